// Stand-in for the outside PrizMetrik library, written from its callers.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Xml;
using PrizMetrik.Geometry;

namespace PrizMetrik.GdtAnalysis
{
    /// <summary>
    /// The state of a feature or an annotation as a list of named members: its read-write properties and
    /// its GetX()/SetX(value) method pairs whose values are plain (text, numbers, flags, enums), geometry,
    /// or references to other features and annotations. A part's XML file, its clone and the lists of
    /// referring objects are all worked out from these lists.
    /// </summary>
    internal sealed class GdtMember
    {
        private static readonly ConcurrentDictionary<Type, List<GdtMember>> cache = new ConcurrentDictionary<Type, List<GdtMember>>();

        public string Name;
        public Type Type;
        public Func<object, object> Get;
        public Action<object, object> Set;

        public bool IsPlain => Type == typeof(string) || Type == typeof(bool) || Type == typeof(int) || Type == typeof(double) || Type.IsEnum;
        public bool IsGeometry => GeoXml.Handles(Type);
        public bool IsReference => typeof(GdtObject).IsAssignableFrom(Type) || Type == typeof(GdtAppliedFeature)
            || Type == typeof(GdtAppliedFeatureCollection) || Type == typeof(GdtAppliedDatumCollection);

        /// <summary>The members of an object of type <paramref name="t"/>; for features only the nominal ones.</summary>
        public static List<GdtMember> Of(Type t)
        {
            return cache.GetOrAdd(t, Build);
        }

        private static List<GdtMember> Build(Type t)
        {
            bool feature = typeof(GdtFeature).IsAssignableFrom(t);
            List<GdtMember> list = new List<GdtMember>();
            HashSet<string> names = new HashSet<string>();
            foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.GetIndexParameters().Length == 0 && p.GetGetMethod() != null && p.GetSetMethod() != null && names.Add(p.Name))
                {
                    PropertyInfo q = p;
                    list.Add(new GdtMember { Name = p.Name, Type = p.PropertyType, Get = o => q.GetValue(o), Set = (o, v) => q.SetValue(o, v) });
                }
            }
            BindingFlags all = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
            foreach (MethodInfo g in t.GetMethods(all))
            {
                if (!g.Name.StartsWith("Get") || g.GetParameters().Length != 0 || g.ReturnType == typeof(void) || g.IsSpecialName)
                {
                    continue;
                }
                string name = g.Name.Substring(3);
                MethodInfo s = t.GetMethod("Set" + name, all, null, new[] { g.ReturnType }, null);
                if (s == null || name.StartsWith("Act") || names.Contains(name))
                {
                    continue;
                }
                GdtMember m = new GdtMember { Name = name, Type = g.ReturnType, Get = o => g.Invoke(o, null), Set = (o, v) => s.Invoke(o, new[] { v }) };
                if ((m.IsPlain || m.IsGeometry) && (!feature || name.StartsWith("Nom")) || m.IsReference)
                {
                    names.Add(name);
                    list.Add(m);
                }
            }
            list.RemoveAll(m => !(m.IsPlain || m.IsGeometry || m.IsReference));
            return list;
        }

        /// <summary>The features and annotations <paramref name="o"/> refers to through its members.</summary>
        public static IEnumerable<GdtObject> References(GdtObject o)
        {
            if (o is GdtFeature)
            {
                foreach (GdtFeature f in ((GdtFeature)o).Sources())
                {
                    yield return f;
                }
                yield break;
            }
            foreach (GdtMember m in Of(o.GetType()))
            {
                if (!m.IsReference)
                {
                    continue;
                }
                object v = m.Get(o);
                if (v is GdtObject)
                {
                    yield return (GdtObject)v;
                }
                else if (v is GdtAppliedFeature)
                {
                    yield return ((GdtAppliedFeature)v).Feature;
                }
                else if (v is GdtAppliedFeatureCollection)
                {
                    foreach (GdtAppliedFeature a in (GdtAppliedFeatureCollection)v)
                    {
                        yield return a.Feature;
                    }
                }
                else if (v is GdtAppliedDatumCollection)
                {
                    foreach (GdtAppliedDatum d in (GdtAppliedDatumCollection)v)
                    {
                        yield return d.Datum;
                    }
                }
            }
        }

        /// <summary>Points every reference member of annotation <paramref name="a"/> at map(reference).</summary>
        public static void Remap(GdtAnnotation a, Func<GdtObject, GdtObject> map)
        {
            foreach (GdtMember m in Of(a.GetType()))
            {
                if (!m.IsReference)
                {
                    continue;
                }
                object v = m.Get(a);
                if (v is GdtObject)
                {
                    m.Set(a, map((GdtObject)v));
                }
                else if (v is GdtAppliedFeature)
                {
                    GdtAppliedFeature f = (GdtAppliedFeature)v;
                    m.Set(a, new GdtAppliedFeature(map(f.Feature) as GdtFeature, f.ActualNominal));
                }
                else if (v is GdtAppliedFeatureCollection)
                {
                    GdtAppliedFeatureCollection now = new GdtAppliedFeatureCollection();
                    foreach (GdtAppliedFeature f in (GdtAppliedFeatureCollection)v)
                    {
                        now.Add(new GdtAppliedFeature(map(f.Feature) as GdtFeature, f.ActualNominal));
                    }
                    m.Set(a, now);
                }
                else if (v is GdtAppliedDatumCollection)
                {
                    GdtAppliedDatumCollection now = new GdtAppliedDatumCollection();
                    foreach (GdtAppliedDatum d in (GdtAppliedDatumCollection)v)
                    {
                        now.Add(new GdtAppliedDatum(map(d.Datum) as GdtDatum, d.Modifier, d.Usage));
                    }
                    m.Set(a, now);
                }
            }
        }
    }

    /// <summary>Geometry values as XML attributes, written with the invariant culture and the "R" format.</summary>
    internal static class GeoXml
    {
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        public static bool Handles(Type t)
        {
            return t == typeof(GeoPoint) || t == typeof(GeoUnitVector) || t == typeof(GeoVector) || t == typeof(GeoPlane)
                || t == typeof(GeoLine) || t == typeof(GeoCircle) || t == typeof(GeoCylinder) || t == typeof(GeoCone)
                || t == typeof(GeoSphere) || t == typeof(GeoEllipse) || t == typeof(GeoOpenSlot) || t == typeof(GeoClosedSlot)
                || t == typeof(GeoNotch) || t == typeof(GeoWedge);
        }

        public static string Text(object v)
        {
            if (v is double)
            {
                return ((double)v).ToString("R", Inv);
            }
            return Convert.ToString(v, Inv);
        }

        public static object Parse(string s, Type t)
        {
            if (t == typeof(string))
            {
                return s;
            }
            if (t.IsEnum)
            {
                return Enum.Parse(t, s);
            }
            return Convert.ChangeType(s, t, Inv);
        }

        private static void Put(XmlElement e, string names, params double[] values)
        {
            string[] n = names.Split(' ');
            for (int i = 0; i < n.Length; i++)
            {
                e.SetAttribute(n[i], Text(values[i]));
            }
        }

        private static double[] Take(XmlElement e, string names)
        {
            string[] n = names.Split(' ');
            double[] v = new double[n.Length];
            for (int i = 0; i < n.Length; i++)
            {
                v[i] = double.Parse(e.GetAttribute(n[i]), Inv);
            }
            return v;
        }

        private const string P = "X Y Z";
        private const string PV = "X Y Z I J K";
        private const string Lon = " LongitudeI LongitudeJ LongitudeK Length Width";

        public static void Write(XmlElement e, object g)
        {
            switch (g)
            {
                case GeoPoint p: Put(e, P, p.X, p.Y, p.Z); break;
                case GeoUnitVector u: Put(e, "I J K", u.I, u.J, u.K); break;
                case GeoVector v: Put(e, "I J K", v.I, v.J, v.K); break;
                case GeoPlane p: Put(e, PV, p.X, p.Y, p.Z, p.I, p.J, p.K); break;
                case GeoLine l: Put(e, PV, l.X, l.Y, l.Z, l.I, l.J, l.K); break;
                case GeoCircle c: Put(e, PV + " R", c.X, c.Y, c.Z, c.I, c.J, c.K, c.R); break;
                case GeoCylinder c: Put(e, PV + " R", c.X, c.Y, c.Z, c.I, c.J, c.K, c.R); break;
                case GeoCone c: Put(e, PV + " FullAngle", c.X, c.Y, c.Z, c.I, c.J, c.K, c.FullAngle); break;
                case GeoSphere s: Put(e, P + " R", s.X, s.Y, s.Z, s.R); break;
                case GeoEllipse s: Put(e, PV + Lon, s.X, s.Y, s.Z, s.I, s.J, s.K, s.LongitudeI, s.LongitudeJ, s.LongitudeK, s.Length, s.Width); break;
                case GeoOpenSlot s: Put(e, PV + " Width", s.X, s.Y, s.Z, s.I, s.J, s.K, s.Width); break;
                case GeoWedge w: Put(e, PV + " DirectionI DirectionJ DirectionK Angle", w.X, w.Y, w.Z, w.I, w.J, w.K, w.DirectionI, w.DirectionJ, w.DirectionK, w.Angle); break;
                case GeoClosedSlot s:
                    e.SetAttribute("SlotType", s.Type.ToString());
                    Put(e, PV + Lon, s.X, s.Y, s.Z, s.I, s.J, s.K, s.LongitudeI, s.LongitudeJ, s.LongitudeK, s.Length, s.Width);
                    break;
                case GeoNotch s:
                    e.SetAttribute("NotchType", s.Type.ToString());
                    Put(e, PV + Lon, s.X, s.Y, s.Z, s.I, s.J, s.K, s.LongitudeI, s.LongitudeJ, s.LongitudeK, s.Length, s.Width);
                    break;
            }
        }

        public static object Read(XmlElement e, Type t)
        {
            double[] v;
            if (t == typeof(GeoPoint))
            {
                v = Take(e, P);
                return new GeoPoint(v[0], v[1], v[2]);
            }
            if (t == typeof(GeoUnitVector))
            {
                v = Take(e, "I J K");
                GeoUnitVector u = new GeoUnitVector();
                u.IJK(v[0], v[1], v[2]);
                return u;
            }
            if (t == typeof(GeoVector))
            {
                v = Take(e, "I J K");
                return new GeoVector(v[0], v[1], v[2]);
            }
            if (t == typeof(GeoPlane))
            {
                v = Take(e, PV);
                GeoPlane p = new GeoPlane();
                p.XYZIJK(v[0], v[1], v[2], v[3], v[4], v[5]);
                return p;
            }
            if (t == typeof(GeoLine))
            {
                v = Take(e, PV);
                GeoLine l = new GeoLine();
                l.XYZIJK(v[0], v[1], v[2], v[3], v[4], v[5]);
                return l;
            }
            if (t == typeof(GeoCircle))
            {
                v = Take(e, PV + " R");
                GeoCircle c = new GeoCircle();
                c.XYZIJKR(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
                return c;
            }
            if (t == typeof(GeoCylinder))
            {
                v = Take(e, PV + " R");
                GeoCylinder c = new GeoCylinder();
                c.XYZIJKR(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
                return c;
            }
            if (t == typeof(GeoCone))
            {
                v = Take(e, PV + " FullAngle");
                GeoCone c = new GeoCone();
                c.XYZIJKA(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
                return c;
            }
            if (t == typeof(GeoSphere))
            {
                v = Take(e, P + " R");
                GeoSphere s = new GeoSphere();
                s.XYZR(v[0], v[1], v[2], v[3]);
                return s;
            }
            if (t == typeof(GeoEllipse))
            {
                v = Take(e, PV + Lon);
                GeoEllipse s = new GeoEllipse();
                s.XYZIJK(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10]);
                return s;
            }
            if (t == typeof(GeoOpenSlot))
            {
                v = Take(e, PV + " Width");
                GeoOpenSlot s = new GeoOpenSlot();
                s.XYZIJK(v[0], v[1], v[2], v[3], v[4], v[5], v[6]);
                return s;
            }
            if (t == typeof(GeoWedge))
            {
                v = Take(e, PV + " DirectionI DirectionJ DirectionK Angle");
                GeoWedge w = new GeoWedge();
                w.XYZIJK(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9]);
                return w;
            }
            if (t == typeof(GeoClosedSlot))
            {
                v = Take(e, PV + Lon);
                GeoClosedSlot s = new GeoClosedSlot();
                s.XYZIJK((GeoClosedSlot.GdtClosedSlotType)Enum.Parse(typeof(GeoClosedSlot.GdtClosedSlotType), e.GetAttribute("SlotType")),
                    v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10]);
                return s;
            }
            if (t == typeof(GeoNotch))
            {
                v = Take(e, PV + Lon);
                GeoNotch s = new GeoNotch();
                s.XYZIJK((GeoNotch.GdtNotchType)Enum.Parse(typeof(GeoNotch.GdtNotchType), e.GetAttribute("NotchType")),
                    v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10]);
                return s;
            }
            return null;
        }
    }
}
