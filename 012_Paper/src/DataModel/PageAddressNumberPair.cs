using System;
using ProtoBuf;

namespace Paper.DataModel
{
    /// <summary>
    /// Names one page of a group: its pen page address and page number. Two pairs are equal when
    /// both parts are equal, so a group's page list can be searched with a new pair.
    /// </summary>
    [ProtoContract]
    public class PageAddressNumberPair : IEquatable<PageAddressNumberPair>
    {
        public PageAddressNumberPair(string pageAddress, int pageNumber)
        {
            PageAddress = pageAddress;
            PageNumber = pageNumber;
        }

        // For deserialisation.
        private PageAddressNumberPair()
        {
        }

        /// <summary>
        /// The pair of a pen page address "section.owner.note.page": the page number counts the
        /// pages of the note from 1, so it is the address's last part plus one.
        /// </summary>
        /// <exception cref="FormatException">The address has not four numeric parts.</exception>
        public static PageAddressNumberPair FromPageAddress(string pageAddress)
        {
            return new PageAddressNumberPair(pageAddress, checked((int)SplitPageAddress(pageAddress)[3] + 1));
        }

        /// <summary>
        /// The paper a page address belongs to: its note, "section.owner.note". Pages of one note
        /// share it.
        /// </summary>
        /// <exception cref="FormatException">The address has not four numeric parts.</exception>
        public static string GetPaperType(string pageAddress)
        {
            var parts = SplitPageAddress(pageAddress);
            return parts[0] + "." + parts[1] + "." + parts[2];
        }

        [ProtoMember(1)]
        public string PageAddress { get; private set; }

        [ProtoMember(2)]
        public int PageNumber { get; private set; }

        public bool Equals(PageAddressNumberPair other)
        {
            return other != null && PageAddress == other.PageAddress && PageNumber == other.PageNumber;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PageAddressNumberPair);
        }

        public override int GetHashCode()
        {
            return ((PageAddress?.GetHashCode() ?? 0) * 397) ^ PageNumber;
        }

        private static long[] SplitPageAddress(string pageAddress)
        {
            var parts = Array.ConvertAll(pageAddress.Split('.'), long.Parse);
            if (parts.Length != 4)
            {
                throw new FormatException("not a page address: " + pageAddress);
            }

            return parts;
        }

        public override string ToString()
        {
            return PageAddress + " #" + PageNumber;
        }
    }
}
