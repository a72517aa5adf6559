// Interfaces shared by the structural model objects and the arrays that hold them.
using System;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Structure
{
    public interface IStructObj : IDisposable
    {
        int ID { get; set; }
        string Name { get; set; }
        Guid Guid { get; set; }
        bool Dummy { get; set; }
        bool deleteObj(RhinoDoc doc);
        bool deleteObj(RhinoDoc doc, bool removeHigher);
    }

    public interface IStructNode : IStructObj
    {
        Point3d Point { get; }
    }

    public interface IStructLine : IStructObj
    {
    }

    public interface IStructElement : IStructObj
    {
        int NodeA { get; }
        int NodeB { get; }
        int PropID { get; }
    }

    public interface IStructBeam : IStructElement
    {
    }

    public interface IStructureArray
    {
        void Reset(StructureModel owner, bool deleteObjs);
    }
}
