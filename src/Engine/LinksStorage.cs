/*
 * Keeps links without duplicates and in insertion order. A HashSet that uses each link's own
 * Equals and GetHashCode detects repeats, and a List keeps the order. Both collections must change
 * together, and AddLinkTo and RemoveLink keep them in step.
 */
using System.Collections.Generic;
using System.Linq;

namespace ValteMex.Orion.Topology.Framework.Engine
{
    // insertion-ordered set of links; what it returns is a copy
    public sealed class LinksStorage
    {
        private static readonly IEqualityComparer<ILinkTo> sameLink = new SameLinkComparer();
        private readonly List<ILinkTo> links = new List<ILinkTo>();
        private readonly HashSet<ILinkTo> linkSet = new HashSet<ILinkTo>(sameLink);

        public void AddLinkTo(ILinkTo link)
        {
            // A link equal to one already stored is ignored, so the first instance keeps its place
            // and identity.
            if (linkSet.Add(link))
            {
                links.Add(link);
            }
        }

        public void AddRange(IEnumerable<ILinkTo> newLinks)
        {
            foreach (var link in newLinks)
            {
                AddLinkTo(link);
            }
        }

        public void RemoveLink(ILinkTo link)
        {
            if (linkSet.Remove(link))
            {
                // Removes the first list entry that equals the link, which may be a different but
                // equal instance.
                links.RemoveAt(links.FindIndex(it => sameLink.Equals(it, link)));
            }
        }

        public IEnumerable<ILinkTo> GetLinks()
        {
            return links.ToList();
        }

        public IEnumerable<T> GetLinksOfType<T>()
        {
            return links.OfType<T>().ToList();
        }

        public bool IsEmpty()
        {
            return links.Count == 0;
        }

        private sealed class SameLinkComparer : IEqualityComparer<ILinkTo>
        {
            public bool Equals(ILinkTo x, ILinkTo y)
            {
                // Equality defers to the link's own Equals, with a null matching only another
                // null.
                return ReferenceEquals(x, y) || (x != null && x.Equals(y));
            }

            public int GetHashCode(ILinkTo link)
            {
                return link.GetHashCode();
            }
        }
    }
}
