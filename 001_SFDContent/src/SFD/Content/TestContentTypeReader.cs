/*
 * Reads one string from the content stream into the Text of a new Test.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using SFD.ContentPipelineExtension;

namespace SFD.Content
{
	public class TestContentTypeReader : ContentTypeReader<Test>
	{
		protected override Test Read(ContentReader input, Test existingInstance)
		{
			Test test = new Test();
			test.Text = input.ReadString();
			return test;
		}
	}
}
