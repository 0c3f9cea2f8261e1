using devDept.Eyeshot.Entities;

namespace RFC.Bolts
{
    /// <summary>
    /// Bolt lines imported from a file, before they are applied as bolts.
    /// </summary>
    public class ImportedBoltGeometryNode : GeometryNode
    {
        public ImportedBoltGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The preview of imported bolts while they are being edited.
    /// </summary>
    public class PreviewEditImportedBoltsGeometryNode : GeometryNode
    {
        public PreviewEditImportedBoltsGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }

    /// <summary>
    /// The preview of bolts being imported.
    /// </summary>
    public class PreviewImportedBoltsGeometryNode : GeometryNode
    {
        public PreviewImportedBoltsGeometryNode(string uid, string name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph)
            : base(uid, name, origEnt, cleanEnt, graph)
        {
        }
    }
}
