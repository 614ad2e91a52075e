using System;
using System.Net;

namespace MiveLor.Helpers.AutoDiscover
{
    /// <summary>
    /// IP address that sorts by its bytes, so device lists order 10.0.0.9 before 10.0.0.10.
    /// </summary>
    public class ComparableIPAddress : IComparable, IComparable<ComparableIPAddress>
    {
        public IPAddress Address { get; }

        public ComparableIPAddress(IPAddress Address)
        {
            this.Address = Address ?? throw new ArgumentNullException(nameof(Address));
        }

        public int CompareTo(ComparableIPAddress other)
        {
            if (other == null)
                return 1;

            byte[] a = Address.GetAddressBytes();
            byte[] b = other.Address.GetAddressBytes();
            if (a.Length != b.Length)
                return a.Length.CompareTo(b.Length);

            for (int i = 0; i < a.Length; i++)
            {
                if (a[i] != b[i])
                    return a[i].CompareTo(b[i]);
            }
            return 0;
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as ComparableIPAddress);
        }

        public override bool Equals(object obj)
        {
            return obj is ComparableIPAddress other && Address.Equals(other.Address);
        }

        public override int GetHashCode()
        {
            return Address.GetHashCode();
        }

        public override string ToString()
        {
            return Address.ToString();
        }

        public static implicit operator IPAddress(ComparableIPAddress A)
        {
            return A?.Address;
        }
    }
}
