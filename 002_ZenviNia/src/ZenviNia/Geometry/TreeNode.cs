using System;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// Defines a Data Tree Node in ZenviNia.  
    /// Item and Location for a single node are defined in this class
    /// </summary>
    /// <typeparam name="TItem">.Net Type of item stored at this node</typeparam>
    /// <typeparam name="TLocation">.Net Type of location.  Tracks the location of the item</typeparam>
    public class TreeNode<TItem, TLocation> where TItem : IComparable where TLocation : NodeGeometry<TLocation>
    {
        /// <summary>
        /// The Item
        /// </summary>
        internal TItem Item;

        /// <summary>
        /// The Node Location
        /// </summary>
        internal TLocation Location;
        internal TLocation mLocation { get => Location; set => Location = value; }

        /// <summary>
        /// Parameterless constructor leaves Item and Location at their defaults, so ZoneOf and
        /// ToString throw on such a node until both are set.
        /// </summary>
        internal TreeNode()
        { }

        internal TreeNode(TItem item, TLocation location)
        {
            Item = item; Location = location;
        }
        /// <summary>
        /// Delegates to the location, so a point node always lands in one of eight zones while a
        /// line node may report Multiple.
        /// </summary>
        internal OcTreeZone ZoneOf(IOcTreeBranch branch)
        {
            return Location.Zone(branch);
        }

        /// <summary>
        /// Overides standard ToString() method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Throws if Item or Location is null.
            return Item.ToString()+" : "+Location.ToString();
        }
    }
}
