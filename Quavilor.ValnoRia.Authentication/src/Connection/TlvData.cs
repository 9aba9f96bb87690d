using System;
using System.Collections.Generic;

namespace Quavilor.ValnoRia.Authentication.Connection
{
    /// <summary>
    /// Tlv data.
    /// </summary>
    public class TlvData
    {
        /// <summary>
        /// Gets a tag.
        /// </summary>
        public byte[] Tag { get; private set; }

        /// <summary>
        /// Gets a length.
        /// </summary>
        public byte[] Length { get; private set; }

        /// <summary>
        /// Gets a value.
        /// </summary>
        public byte[] Value { get; private set; }

        /// <summary>
        /// Gets a tag size.
        /// </summary>
        public uint TagSize { get; private set; }

        /// <summary>
        /// Gets a length size.
        /// </summary>
        public uint LengthSize { get; private set; }

        /// <summary>
        /// Gets a value size.
        /// </summary>
        public uint ValueSize { get; private set; }

        /// <summary>
        /// Set a tag.
        /// </summary>
        /// <param name="size">Tag size.</param>
        /// <param name="tag">Tag.</param>
        /// <returns></returns>
        public TlvData SetTag(uint size, byte[] tag)
        {
           // Setters return this so tag, length and value can be chained before GetTlv.
           Tag = tag;
           TagSize = size;

           return this;
        }

        /// <summary>
        /// Set a length.
        /// </summary>
        /// <param name="size">Length size.</param>
        /// <param name="length">Length.</param>
        /// <returns></returns>
        public TlvData SetLength(uint size, byte[] length)
        {
            Length = length;
            LengthSize = size;

            return this;
        }

        /// <summary>
        /// Set a value.
        /// </summary>
        /// <param name="size">Value size.</param>
        /// <param name="val">Value.</param>
        /// <returns></returns>
        public TlvData SetValue(uint size, byte[] val)
        {
            Value = val;
            ValueSize = size;

            return this;
        }

        /// <summary>
        /// Get a tlv.
        /// </summary>
        /// <returns>Tlv data.</returns>
        public byte[] GetTlv()
        {
            // The array is sized from the declared sizes, not from the arrays' own lengths, so
            // each size must match its array or CopyTo throws or leaves zero bytes.
            byte[] Tlv = new byte[TagSize + LengthSize + ValueSize];
            // All three parts must have been set before this call; an unset part is null and
            // CopyTo throws.
            Tag.CopyTo(Tlv, 0);
            // Length starts right after the tag, at offset TagSize; for example, a tag size of 1
            // and a length size of 2 put the length at offset 1 and the value at offset 3.
            Length.CopyTo(Tlv, TagSize);
            Value.CopyTo(Tlv, TagSize + LengthSize);

            return Tlv;
        }
    }
}
