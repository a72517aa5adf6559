// Stand-in for the CAD program's SDK: model files, read from a plain-text model format (one record a line).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.StandIn;

namespace Rhino.FileIO
{
    public class File3dmSettings
    {
        public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
        public double ModelAbsoluteTolerance { get; set; } = 0.001;
    }

    public class File3dmObject
    {
        internal File3dmObject(GeometryBase geometry, ObjectAttributes attributes)
        {
            Geometry = geometry;
            Attributes = attributes;
        }

        public GeometryBase Geometry { get; }
        public ObjectAttributes Attributes { get; }
    }

    public class File3dmObjectTable : IEnumerable<File3dmObject>
    {
        private readonly List<File3dmObject> m_objects = new List<File3dmObject>();

        internal void Add(GeometryBase geometry, ObjectAttributes attributes)
        {
            m_objects.Add(new File3dmObject(geometry, attributes));
        }

        public IEnumerator<File3dmObject> GetEnumerator() => m_objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    // Model file records (words separated by spaces, '#' starts a comment):
    //   units Millimeters | tolerance 0.01 | layer Name | current Layer
    //   point Layer ObjectName x,y,z | polyline Layer ObjectName x,y,z x,y,z ...
    // Names are single words; a layer given as a full path Parent::Child is a sub-layer (parents made as needed);
    // `current` names the current layer. A file that is not in this form cannot be read (Read returns null).
    public class File3dm : IDisposable
    {
        private readonly List<Layer> m_layers = new List<Layer>();

        public File3dmSettings Settings { get; } = new File3dmSettings();
        public File3dmObjectTable Objects { get; } = new File3dmObjectTable();
        public IList<Layer> Layers => m_layers;
        // Index in Layers of the layer saved as current, -1 when the file names none.
        public int CurrentLayerIndex { get; private set; } = -1;

        private int LayerIndex(string path)
        {
            Guid parentId = Guid.Empty;
            int index = -1;
            foreach (string name in path.Split(new[] { "::" }, StringSplitOptions.None))
            {
                index = m_layers.FindIndex(l => l.ParentLayerId == parentId && string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
                if (index < 0)
                {
                    Layer layer = new Layer();
                    layer.Name = name;
                    layer.ParentLayerId = parentId;
                    layer.LayerIndex = m_layers.Count;
                    m_layers.Add(layer);
                    index = layer.LayerIndex;
                }
                parentId = m_layers[index].Id;
            }
            return index;
        }

        public static File3dm Read(string path)
        {
            if (!File.Exists(path))
                return null;
            File3dm model = new File3dm();
            foreach (string raw in File.ReadAllLines(path))
            {
                int hash = raw.IndexOf('#');
                string line = (hash >= 0 ? raw.Substring(0, hash) : raw).Trim();
                if (line.Length == 0)
                    continue;
                string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                string kind = words[0].ToLowerInvariant();
                if (kind == "units" && words.Length == 2 && Enum.TryParse(words[1], true, out UnitSystem units))
                {
                    model.Settings.ModelUnitSystem = units;
                }
                else if (kind == "tolerance" && words.Length == 2 && CommandLine.TryParseNumber(words[1], out double tolerance))
                {
                    model.Settings.ModelAbsoluteTolerance = tolerance;
                }
                else if (kind == "layer" && words.Length == 2)
                {
                    model.LayerIndex(words[1]);
                }
                else if (kind == "current" && words.Length == 2)
                {
                    model.CurrentLayerIndex = model.LayerIndex(words[1]);
                }
                else if ((kind == "point" || kind == "polyline") && words.Length >= 4)
                {
                    List<Point3d> points = new List<Point3d>();
                    for (int i = 3; i < words.Length; i++)
                    {
                        if (!CommandLine.TryParsePoint(words[i], out Point3d p))
                            return null;
                        points.Add(p);
                    }
                    ObjectAttributes attributes = new ObjectAttributes();
                    attributes.LayerIndex = model.LayerIndex(words[1]);
                    attributes.Name = words[2];
                    GeometryBase geometry;
                    if (kind == "point")
                        geometry = new Point(points[0]);
                    else
                        geometry = new PolylineCurve(points);
                    model.Objects.Add(geometry, attributes);
                }
                else
                {
                    return null;
                }
            }
            return model;
        }

        /// <summary>
        /// The body is empty because this stub holds only managed lists, unlike RhinoCommon, whose
        /// File3dm releases native model memory here.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
