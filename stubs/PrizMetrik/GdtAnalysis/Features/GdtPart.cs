// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Generic;
using System.Xml;
using PrizMetrik.GdtAnalysisSupport;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// A toleranced part: its features and annotations, a clone of them, and its XML file.
    /// </summary>
    /// <remarks>
    /// The XML file: a GdtPart element (Name, and PartTolerance: the index of that annotation) holding a
    /// Features and an Annotations element. Each feature or annotation is an element named after its class
    /// whose attributes are its plain members (Name, IsInner, Tolerance, Modifier, ...) and whose child
    /// elements are its nominal geometry (e.g. NomCylinder X Y Z I J K R), its references to features
    /// (Ref: an index into Features; an applied feature also has ActualNominal) and, for an annotation,
    /// its datum references (Datum: an index into Annotations, with Modifier and Usage). Numbers are
    /// written with the invariant culture and the "R" format, so they read back exactly.
    /// </remarks>
    public class GdtPart : ICloneable
    {
        public GdtPart()
        {
            Features = new GdtFeatureCollection { Owner = this };
            Annotations = new GdtAnnotationCollection { Owner = this };
        }

        public string Name { get; set; } = "";

        public GdtFeatureCollection Features { get; }

        public GdtAnnotationCollection Annotations { get; }

        /// <summary>The general tolerance of the part (a tolerance for every feature no other controls), if any.</summary>
        public GdtAnnotation PartTolerance { get; set; }

        /// <summary>Takes the feature out of the part; it no longer counts as built from the features it refers to.</summary>
        public void RemoveFeature(GdtFeature feature)
        {
            if (Features.Contains(feature))
            {
                Features.Remove(feature);
            }
            feature?.Unrefer();
        }

        /// <summary>Takes the annotation out of the part; it no longer counts as applied to the features it refers to.</summary>
        public void RemoveAnnotation(GdtAnnotation annotation)
        {
            if (Annotations.Contains(annotation))
            {
                Annotations.Remove(annotation);
            }
            if (PartTolerance == annotation)
            {
                PartTolerance = null;
            }
            annotation?.Unrefer();
        }

        /// <summary>
        /// A deep copy: each feature and annotation cloned, in order, every reference between them pointing
        /// at the clones.
        /// </summary>
        public object Clone()
        {
            GdtPart copy = new GdtPart { Name = Name };
            Dictionary<GdtObject, GdtObject> map = new Dictionary<GdtObject, GdtObject>(ReferenceEqualityComparer.Instance);
            foreach (GdtFeature f in Features)
            {
                GdtFeature c = (GdtFeature)f.Clone();
                map[f] = c;
                copy.Features.Add(c);
            }
            foreach (GdtAnnotation a in AllAnnotations())
            {
                GdtAnnotation c = (GdtAnnotation)a.Clone();
                map[a] = c;
                if (Annotations.Contains(a))
                {
                    copy.Annotations.Add(c);
                }
            }
            Func<GdtObject, GdtObject> to = o => o != null && map.ContainsKey(o) ? map[o] : o;
            foreach (GdtFeature c in copy.Features)
            {
                c.Remap(f => (GdtFeature)to(f));
            }
            foreach (GdtAnnotation a in AllAnnotations())
            {
                GdtMember.Remap((GdtAnnotation)map[a], to);
            }
            copy.PartTolerance = (GdtAnnotation)to(PartTolerance);
            return copy;
        }

        /// <summary>Releases every feature and annotation and empties the part.</summary>
        public void Close()
        {
            List<GdtObject> all = new List<GdtObject>();
            foreach (GdtFeature f in Features)
            {
                all.Add(f);
            }
            all.AddRange(AllAnnotations());
            Features.Clear();
            Annotations.Clear();
            PartTolerance = null;
            foreach (GdtObject o in all)
            {
                o.Release();
            }
        }

        /// <summary>Releases an object: it leaves its part and drops its references to other objects and theirs to it.</summary>
        public static void ReleaseGdtObject(GdtObject gdtObject)
        {
            if (gdtObject == null)
            {
                return;
            }
            GdtPart part = gdtObject.Part;
            if (part != null)
            {
                if (gdtObject is GdtFeature)
                {
                    part.RemoveFeature((GdtFeature)gdtObject);
                }
                else if (gdtObject is GdtAnnotation)
                {
                    part.RemoveAnnotation((GdtAnnotation)gdtObject);
                }
            }
            gdtObject.Release();
        }

        internal static void Adopt(GdtPart owner, GdtObject o)
        {
            if (owner != null && o != null)
            {
                o.Part = owner;
            }
        }

        internal static void Disown(GdtPart owner, GdtObject o)
        {
            if (owner != null && o != null && o.Part == owner)
            {
                o.Part = null;
            }
        }

        /// <summary>The annotations, and the part tolerance when it is not one of them.</summary>
        private List<GdtAnnotation> AllAnnotations()
        {
            List<GdtAnnotation> all = new List<GdtAnnotation>();
            foreach (GdtAnnotation a in Annotations)
            {
                all.Add(a);
            }
            if (PartTolerance != null && !Annotations.Contains(PartTolerance))
            {
                all.Add(PartTolerance);
            }
            return all;
        }

        public void WriteXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("GdtPart");
            doc.AppendChild(root);
            root.SetAttribute("Name", Name ?? "");
            List<GdtObject> features = new List<GdtObject>();
            foreach (GdtFeature f in Features)
            {
                features.Add(f);
            }
            List<GdtObject> annotations = new List<GdtObject>(AllAnnotations());
            if (PartTolerance != null)
            {
                root.SetAttribute("PartTolerance", annotations.IndexOf(PartTolerance).ToString());
            }
            XmlElement fs = doc.CreateElement("Features");
            root.AppendChild(fs);
            foreach (GdtObject f in features)
            {
                fs.AppendChild(WriteObject(doc, f, features, annotations));
            }
            XmlElement ans = doc.CreateElement("Annotations");
            root.AppendChild(ans);
            foreach (GdtObject a in annotations)
            {
                XmlElement e = WriteObject(doc, a, features, annotations);
                if (!Annotations.Contains((GdtAnnotation)a))
                {
                    e.SetAttribute("InPart", "false");
                }
                ans.AppendChild(e);
            }
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter w = XmlWriter.Create(path, settings))
            {
                doc.Save(w);
            }
        }

        /// <summary>Replaces the part's content with that of the XML file.</summary>
        public void ReadXml(string path)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(path);
            XmlElement root = doc.DocumentElement;
            Features.Clear();
            Annotations.Clear();
            PartTolerance = null;
            Name = root.GetAttribute("Name");
            List<XmlElement> fElems = Children(root["Features"]);
            List<XmlElement> aElems = Children(root["Annotations"]);
            List<GdtObject> features = new List<GdtObject>();
            List<GdtObject> annotations = new List<GdtObject>();
            foreach (XmlElement e in fElems)
            {
                features.Add(Create(e.Name));
            }
            foreach (XmlElement e in aElems)
            {
                annotations.Add(Create(e.Name));
            }
            for (int i = 0; i < fElems.Count; i++)
            {
                ReadObject(fElems[i], features[i], features, annotations);
                Features.Add((GdtFeature)features[i]);
            }
            for (int i = 0; i < aElems.Count; i++)
            {
                ReadObject(aElems[i], annotations[i], features, annotations);
                if (aElems[i].GetAttribute("InPart") != "false")
                {
                    Annotations.Add((GdtAnnotation)annotations[i]);
                }
            }
            if (root.HasAttribute("PartTolerance"))
            {
                PartTolerance = (GdtAnnotation)annotations[int.Parse(root.GetAttribute("PartTolerance"))];
            }
        }

        private static GdtObject Create(string typeName)
        {
            Type t = typeof(GdtPart).Assembly.GetType("PrizMetrik.GdtAnalysis." + typeName, true);
            return (GdtObject)Activator.CreateInstance(t, true);
        }

        private static List<XmlElement> Children(XmlElement e)
        {
            List<XmlElement> list = new List<XmlElement>();
            if (e != null)
            {
                foreach (XmlNode n in e.ChildNodes)
                {
                    if (n is XmlElement)
                    {
                        list.Add((XmlElement)n);
                    }
                }
            }
            return list;
        }

        private static XmlElement WriteObject(XmlDocument doc, GdtObject o, List<GdtObject> features, List<GdtObject> annotations)
        {
            XmlElement e = doc.CreateElement(o.GetType().Name);
            foreach (GdtMember m in GdtMember.Of(o.GetType()))
            {
                object v = m.Get(o);
                if (v == null)
                {
                    continue;
                }
                if (m.IsPlain)
                {
                    e.SetAttribute(m.Name, GeoXml.Text(v));
                    continue;
                }
                XmlElement c = doc.CreateElement(m.Name);
                if (m.IsGeometry)
                {
                    GeoXml.Write(c, v);
                }
                else if (v is GdtFeature)
                {
                    c.SetAttribute("Ref", features.IndexOf((GdtFeature)v).ToString());
                }
                else if (v is GdtAnnotation)
                {
                    c.SetAttribute("Datum", annotations.IndexOf((GdtAnnotation)v).ToString());
                }
                else if (v is GdtAppliedFeature)
                {
                    WriteApplied(c, (GdtAppliedFeature)v, features);
                }
                else if (v is GdtAppliedFeatureCollection)
                {
                    foreach (GdtAppliedFeature a in (GdtAppliedFeatureCollection)v)
                    {
                        XmlElement ae = doc.CreateElement("Applied");
                        WriteApplied(ae, a, features);
                        c.AppendChild(ae);
                    }
                }
                else if (v is GdtAppliedDatumCollection)
                {
                    foreach (GdtAppliedDatum d in (GdtAppliedDatumCollection)v)
                    {
                        XmlElement de = doc.CreateElement("AppliedDatum");
                        de.SetAttribute("Datum", annotations.IndexOf(d.Datum).ToString());
                        de.SetAttribute("Modifier", d.Modifier.ToString());
                        de.SetAttribute("Usage", d.Usage.ToString());
                        c.AppendChild(de);
                    }
                }
                e.AppendChild(c);
            }
            if (o is GdtSimplePlane && ((GdtSimplePlane)o).GetBoundaryPoints().Count > 0)
            {
                XmlElement c = doc.CreateElement("BoundaryPoints");
                foreach (Geometry.GeoPoint p in ((GdtSimplePlane)o).GetBoundaryPoints())
                {
                    XmlElement pe = doc.CreateElement("Point");
                    GeoXml.Write(pe, p);
                    c.AppendChild(pe);
                }
                e.AppendChild(c);
            }
            if (o is GdtFeature && ((GdtFeature)o).GetCompPts().Count > 0)
            {
                XmlElement c = doc.CreateElement("CompPts");
                foreach (CompPt p in ((GdtFeature)o).GetCompPts())
                {
                    XmlElement pe = doc.CreateElement("CompPt");
                    WriteGeometry(pe, "ActPoint", p.ActPoint);
                    WriteGeometry(pe, "ActNormal", p.ActNormal);
                    WriteGeometry(pe, "NomPoint", p.NomPoint);
                    WriteGeometry(pe, "NomNormal", p.NomNormal);
                    c.AppendChild(pe);
                }
                e.AppendChild(c);
            }
            return e;
        }

        private static void WriteGeometry(XmlElement parent, string name, object g)
        {
            if (g != null)
            {
                XmlElement e = parent.OwnerDocument.CreateElement(name);
                GeoXml.Write(e, g);
                parent.AppendChild(e);
            }
        }

        private static T ReadGeometry<T>(XmlElement parent, string name) where T : class
        {
            return parent[name] == null ? null : (T)GeoXml.Read(parent[name], typeof(T));
        }

        private static void WriteApplied(XmlElement e, GdtAppliedFeature a, List<GdtObject> features)
        {
            e.SetAttribute("Ref", features.IndexOf(a.Feature).ToString());
            e.SetAttribute("ActualNominal", a.ActualNominal.ToString());
        }

        private static void ReadObject(XmlElement e, GdtObject o, List<GdtObject> features, List<GdtObject> annotations)
        {
            foreach (GdtMember m in GdtMember.Of(o.GetType()))
            {
                if (m.IsPlain)
                {
                    if (e.HasAttribute(m.Name))
                    {
                        m.Set(o, GeoXml.Parse(e.GetAttribute(m.Name), m.Type));
                    }
                    continue;
                }
                XmlElement c = e[m.Name];
                if (c == null)
                {
                    continue;
                }
                if (m.IsGeometry)
                {
                    m.Set(o, GeoXml.Read(c, m.Type));
                }
                else if (typeof(GdtFeature).IsAssignableFrom(m.Type))
                {
                    m.Set(o, Find(features, c.GetAttribute("Ref")));
                }
                else if (typeof(GdtAnnotation).IsAssignableFrom(m.Type))
                {
                    m.Set(o, Find(annotations, c.GetAttribute("Datum")));
                }
                else if (m.Type == typeof(GdtAppliedFeature))
                {
                    m.Set(o, ReadApplied(c, features));
                }
                else if (m.Type == typeof(GdtAppliedFeatureCollection))
                {
                    GdtAppliedFeatureCollection list = new GdtAppliedFeatureCollection();
                    foreach (XmlElement ae in Children(c))
                    {
                        list.Add(ReadApplied(ae, features));
                    }
                    m.Set(o, list);
                }
                else if (m.Type == typeof(GdtAppliedDatumCollection))
                {
                    GdtAppliedDatumCollection list = new GdtAppliedDatumCollection();
                    foreach (XmlElement de in Children(c))
                    {
                        list.Add(new GdtAppliedDatum((GdtDatum)Find(annotations, de.GetAttribute("Datum")),
                            (GdtMCM)GeoXml.Parse(de.GetAttribute("Modifier"), typeof(GdtMCM)),
                            (GdtAppliedDatum.GdtDatumUsage)GeoXml.Parse(de.GetAttribute("Usage"), typeof(GdtAppliedDatum.GdtDatumUsage))));
                    }
                    m.Set(o, list);
                }
            }
            if (o is GdtSimplePlane && e["BoundaryPoints"] != null)
            {
                Geometry.GeoPointCollection points = new Geometry.GeoPointCollection();
                foreach (XmlElement pe in Children(e["BoundaryPoints"]))
                {
                    points.Add((Geometry.GeoPoint)GeoXml.Read(pe, typeof(Geometry.GeoPoint)));
                }
                ((GdtSimplePlane)o).SetBoundaryPoints(points, false);
            }
            if (o is GdtFeature && e["CompPts"] != null)
            {
                CompPtCollection points = new CompPtCollection();
                foreach (XmlElement pe in Children(e["CompPts"]))
                {
                    points.Add(new CompPt(ReadGeometry<Geometry.GeoPoint>(pe, "ActPoint"), ReadGeometry<Geometry.GeoUnitVector>(pe, "ActNormal"),
                        ReadGeometry<Geometry.GeoPoint>(pe, "NomPoint"), ReadGeometry<Geometry.GeoUnitVector>(pe, "NomNormal")));
                }
                ((GdtFeature)o).SetCompPts(points);
            }
        }

        private static GdtAppliedFeature ReadApplied(XmlElement e, List<GdtObject> features)
        {
            return new GdtAppliedFeature((GdtFeature)Find(features, e.GetAttribute("Ref")),
                (GdtActualNominal)GeoXml.Parse(e.GetAttribute("ActualNominal"), typeof(GdtActualNominal)));
        }

        private static GdtObject Find(List<GdtObject> list, string index)
        {
            int i = int.Parse(index);
            return i >= 0 && i < list.Count ? list[i] : null;
        }
    }
}
