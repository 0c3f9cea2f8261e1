namespace RS3
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using devDept.Geometry;
    using RFC;

    /// <summary>
    /// This is a node that can be parented by the Bolts node and can create
    /// Stage Entity Results to plot along the <see cref="BoltContourGeometryNode"/>.
    /// </summary>
    public class BoltContourGeometryNode : LineQueryBase
    {
        /// <summary>
        /// Forwards to the labelled overload with no label; every other argument passes through
        /// unchanged.
        /// </summary>
        public BoltContourGeometryNode(string uid, string name, RFC.CAD3DGraph graph, BoltContourOperationNode parentOperation, int indexIntoPattern, bool initializeLater) :
            this(uid, name, null, graph, parentOperation, indexIntoPattern, initializeLater)
        {
        }

        /// <summary>
        /// The base call builds the path from the bolt's section data, so parentOperation must be
        /// non-null before the body runs; the later null check cannot guard the base call or the
        /// BoltID line.
        /// </summary>
        public BoltContourGeometryNode(string uid, string name, RFC.LabelModel label, RFC.CAD3DGraph graph, BoltContourOperationNode parentOperation, int indexIntoPattern, bool initializeLater) :
        base(uid, name, getSectionsSegments(parentOperation.BoltsResultsMetaData, parentOperation.BoltNode.UID, indexIntoPattern), label, graph, 3, false, initializeLater)
        {
            FileLabel = "BoltContourGeometryNode";
            if (parentOperation != null)
            {
                // Makes room for one parent before the parent operation is assigned.
                growParents(1);
                ParentOperation = parentOperation;
            }

            BoltID = new ResultsBoltsMetaData.BoltIdentifier(parentOperation.BoltNode.UID, indexIntoPattern);
            // Replaces any labels the base created with one label per path vertex, so label i
            // always sits on vertex i.
            Labels.Clear();
            for (int i = 0; i < Path.Vertices.Count(); i++)
            {
                BoltContourLabelModel labelModel = new BoltContourLabelModel(Guid.NewGuid().ToString(), Path.Vertices[i], this, i);
                Labels.Add(labelModel);
            }
        }

        /// <summary>
        /// Returns solid data types that this node requires, including any intermediate node's data types.
        /// </summary>
        /// <param name="requiredSolidDataTypes">The hashset of required solid data types.</param>
        public override void getRequiredSolidDataTypes(System.Collections.Generic.HashSet<ulong> requiredSolidDataTypes)
        {
            // This node needs only solid data type 35, and adds nothing for intermediate nodes.
            requiredSolidDataTypes.Add(35ul);
        }

        /// <summary>
        /// Gets the UID  and index of the bolt node that this node was created with.
        /// </summary>
        public ResultsBoltsMetaData.BoltIdentifier BoltID { get; private set; }

        #region Query Graph Static Methods

        /// <summary>
        /// Gets the sections of data for a given bolt node based off of the metadata of the results.
        /// </summary>
        /// <param name="boltsResultsMetaData">The bolt values from the results.</param>
        /// <param name="boltGeometryNodeID">The bolt geometry node's UID.</param>
        /// <param name="indexIntoPattern">The bolt geometry node's index into its bolting pattern (-1 if non-patterned bolt node).</param>
        /// <returns>The section borders from the metadata</returns>
        public static List<Point3D> getSectionsSegments(ResultsBoltsMetaData boltsResultsMetaData, string boltGeometryNodeID, int indexIntoPattern)
        {
            // Collects the first node and any middle node of every element across all sections in
            // order, then the last element's end node once, so shared borders are not repeated.
            List<Point3D> sectionBorders = new List<Point3D>();
            ResultsBoltsMetaData.BoltIdentifier boltID = new ResultsBoltsMetaData.BoltIdentifier(boltGeometryNodeID, indexIntoPattern);
            int numSections = boltsResultsMetaData.getBoltNumSections(boltID);
            List<ResultsBoltsMetaData.BoltSection> boltSections = new List<ResultsBoltsMetaData.BoltSection>();
            for (int i = 0; i < numSections; i++)
            {
                ResultsBoltsMetaData.BoltSection boltSection = boltsResultsMetaData.getBoltSection(boltID, i);
                boltSections.Add(boltSection);
            }
            // Stays null when there are no sections or the last section has no elements; no end
            // point is then appended.
            Point3D end = null;
            for (int i = 0; i < numSections; i++)
            {
                for (int j = 0; j < boltSections[i].elements.Count; j++)
                {
                    sectionBorders.Add(boltSections[i].elements[j].nodeLocations.Item1);
                    // Item3 is optional; an element without it adds only its first node.
                    if (boltSections[i].elements[j].nodeLocations.Item3 != null)
                    {
                        sectionBorders.Add(boltSections[i].elements[j].nodeLocations.Item3);
                    }
                    // Only the final element of the final section adds its end node, because every
                    // earlier end is the next element's first node.
                    if (i == numSections - 1 && j == boltSections[i].elements.Count - 1)
                    {
                        end = boltSections[i].elements[j].nodeLocations.Item2;
                    }
                }
            }
            if (end != null)
                sectionBorders.Add(end); //because there is also a starting node
            return sectionBorders;
        }

        /// <summary>
        /// For example, pattern index 2 and bolt UID "abc" give "2-abc"; a non-patterned bolt uses
        /// index -1 and gives "-1-abc".
        /// </summary>
        public static string getBoltContourGeometryNodeID(RFC.BoltGeometryNode boltNode, int indexIntoPattern)
        {
            return indexIntoPattern.ToString() + "-" + boltNode.UID;
        }

        #endregion

        public override void IntersectWithMesh()
        {
            this.IntersectWithBoundingVolume();
        }
    }

    /// <summary>
    /// A model that gets a value from a given line that it is within
    /// </summary>
    public class BoltContourLabelModel : LineQueryLabelModel
    {
        public BoltContourLabelModel(string id, Point3D target, LineQueryBase boltNode, int index) :
        base(id, target, boltNode, index)
        {
        }
    }
}
