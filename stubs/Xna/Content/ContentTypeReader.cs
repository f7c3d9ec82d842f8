// Stand-in for XNA 4.0 ContentTypeReader: plain replacement written for this project.
using System;

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Unlike XNA's ContentTypeReader, there is no Initialize or TypeVersion to override here.
    /// </summary>
    public abstract class ContentTypeReader
    {
        protected ContentTypeReader(Type targetType)
        {
            TargetType = targetType;
        }

        public Type TargetType { get; private set; }

        internal abstract object ReadObject(ContentReader input, object existingInstance);
    }

    public abstract class ContentTypeReader<T> : ContentTypeReader
    {
        protected ContentTypeReader()
            : base(typeof(T))
        {
        }

        internal override object ReadObject(ContentReader input, object existingInstance)
        {
            return Read(input, existingInstance is T ? (T)existingInstance : default(T));
        }

        protected internal abstract T Read(ContentReader input, T existingInstance);
    }
}
