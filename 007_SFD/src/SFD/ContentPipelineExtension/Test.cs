namespace SFD.ContentPipelineExtension
{
    /// <summary>
    /// The test content type read by TestContentTypeReader.
    /// </summary>
    public class Test
    {
        public string Text { get; set; }
    }
}
