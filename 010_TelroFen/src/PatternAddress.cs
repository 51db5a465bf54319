/*
 * PatternAddress converts four integer parts to and from the dotted text form.
 * PatternAddressRegistry compares addresses by that text, so addresses with the same four numbers
 * count as one.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;

namespace TelroFen
{
    /// <summary>
    /// A page address section.owner.note.page; -1 in a part stands for any value.
    /// </summary>
    [DataContract]
    public class PatternAddress
    {
        public PatternAddress(int section, int owner, int note, int page)
        {
            Section = section;
            Owner = owner;
            Note = note;
            Page = page;
        }

        [DataMember] public int Section { get; private set; }
        [DataMember] public int Owner { get; private set; }
        [DataMember] public int Note { get; private set; }
        [DataMember] public int Page { get; private set; }

        /// <summary>
        /// Reads the form "section.owner.note.page", e.g. "3.27.-1.-1"; throws FormatException for
        /// any other form.
        /// </summary>
        public static PatternAddress Parse(string address)
        {
            var parts = address.Split('.');
            // "3.27.-1" has three parts and is rejected here.
            if (parts.Length != 4)
            {
                throw new FormatException($"Not a pattern address: '{address}'");
            }

            // A part that is not an integer makes int.Parse throw FormatException; one beyond the
            // int range throws OverflowException instead.
            var values = parts.Select(p => int.Parse(p, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture)).ToArray();
            return new PatternAddress(values[0], values[1], values[2], values[3]);
        }

        /// <summary>
        /// This text is the registry's key: "+3.27.-1.-01" parses and prints as "3.27.-1.-1".
        /// </summary>
        public override string ToString() => string.Join(".", Section, Owner, Note, Page);
    }

    /// <summary>
    /// The distinct addresses registered so far, in the order of registration.
    /// </summary>
    public class PatternAddressRegistry
    {
        private readonly List<PatternAddress> _addresses = new List<PatternAddress>();

        public IEnumerable<PatternAddress> RegisteredPatternAddresses
        {
            get
            {
                lock (_addresses)
                {
                    // A copy is returned, so callers can enumerate it while other threads
                    // register.
                    return _addresses.ToArray();
                }
            }
        }

        /// <summary>
        /// True when the address was not registered before.
        /// </summary>
        public bool RegisterPattern(PatternAddress address)
        {
            lock (_addresses)
            {
                // The lock is re-entrant for the same thread, so IsRegistered can take it again.
                // Checking and adding under one lock keeps two threads from both adding the same
                // address.
                if (IsRegistered(address.ToString()))
                {
                    return false;
                }

                _addresses.Add(address);
                return true;
            }
        }

        public bool IsRegistered(string address)
        {
            // Parsing happens before the lock, so a malformed string throws without holding it.
            var key = PatternAddress.Parse(address).ToString();
            lock (_addresses)
            {
                return _addresses.Any(a => a.ToString() == key);
            }
        }
    }
}
