// Stand-in for the CAD host's API (RevitAPI.dll): the stand-in's plain model file (JSON), read by Application.OpenDocumentFile and written by Document.Save.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Model file: <c>{ "title", "units": "imperial"|"metric", "elements": [ ... ], "connections": [ ["C1:1", "F1:1"], ... ] }</c>.
    /// Lengths are in feet, angles in radians. Each element has a "class" and a file-local "id" that others refer to:
    /// Level (name, elevation); ViewPlan (name, level, active); ConduitStandard (name, sizes: [[nominal, inner, outer, bendRadius]]);
    /// ConduitType (name, standard, bendRadius, family, unionLength); Conduit (type, level, start [x,y,z], end [x,y,z], diameter);
    /// Elbow / Union / Tee (connect: ["C1:1", "C2:0"(, "C3:0")] — made by doc.Create.New*Fitting, so conduits are trimmed and joined);
    /// DuctType / CableTrayType (name); Duct / CableTray (type, level, start, end); Takeoff (connect: ["D2:0", "D1"] — a branch end and the curve it taps);
    /// FamilyInstance (category "OST_…", family, symbol, partType, level, point, rotation, connectors: [{offset, direction, radius}] of this instance);
    /// Element (category, name: a plain element such as an electrical circuit).
    /// Any element may carry "parameters": { name: value } — a string, integer, number, {"id": ref} or null (no value yet); built-in ones are written,
    /// others added (under a BuiltInParameter's name, as that built-in parameter) — and "owner": the user who has it checked out (when workshared).
    /// "connections" joins connectors named "elementId:connectorId" (a conduit's ends are 0 and 1, a family instance's connectors count from 1).
    /// </summary>
    internal static class ModelFile
    {
        public static Document Load(Autodesk.Revit.ApplicationServices.Application app, string path)
        {
            if (!File.Exists(path)) throw new Autodesk.Revit.Exceptions.FileNotFoundException("The model file does not exist: " + path);
            var root = JObject.Parse(File.ReadAllText(path));
            var doc = new Document(app) { PathName = Path.GetFullPath(path), Title = (string)root["title"] ?? Path.GetFileNameWithoutExtension(path) };
            if ((string)root["units"] == "metric") doc.SetUnits(new Units(UnitSystem.Metric));
            if (root["family"] is JObject family) LoadFamilyPart(doc, family);
            var ids = new Dictionary<string, Element>();
            Element Ref(JToken t) => t == null ? null : ids.TryGetValue((string)t, out var e) ? e : throw new InvalidDataException("Unknown element id '" + t + "' in " + path);
            Connector Con(string s)
            {
                var parts = s.Split(':');
                var e = Ref(parts[0]);
                var cm = (e as MEPCurve)?.ConnectorManager ?? (e as FamilyInstance)?.MEPModel?.ConnectorManager;
                return cm?.Lookup(int.Parse(parts[1])) ?? throw new InvalidDataException("No connector " + s + " in " + path);
            }
            foreach (JObject j in root["elements"] ?? new JArray())
            {
                string cls = (string)j["class"], name = (string)j["name"];
                Element e;
                switch (cls)
                {
                    case "Level":
                        e = Level.Create(doc, (double?)j["elevation"] ?? 0);
                        if (name != null) e.Name = name;
                        break;
                    case "ViewPlan":
                        var v = ViewPlan.Create(doc, ElementId.InvalidElementId, Ref(j["level"])?.Id ?? ElementId.InvalidElementId);
                        if (name != null) v.Name = name;
                        if ((bool?)j["active"] == true || doc.ActiveView == null) doc.ActiveView = v;
                        e = v;
                        break;
                    case "ConduitStandard":
                        e = ConduitStandard.Create(doc, name);
                        foreach (JArray s in j["sizes"] ?? new JArray())
                            ConduitSizeSettings.GetConduitSizeSettings(doc).AddSize(name, new ConduitSize((double)s[0], (double)s[1], (double)s[2], s.Count > 3 ? (double)s[3] : 0));
                        break;
                    case "ConduitType":
                        var ctype = ConduitType.Create(doc, name, Ref(j["standard"])?.Id, (double?)j["bendRadius"] ?? 0, (string)j["family"] ?? "Conduit with Fittings");
                        if (j["unionLength"] != null) ctype.Union?.LookupParameter("Length").Set((double)j["unionLength"]);
                        e = ctype;
                        break;
                    case "Conduit":
                        var c = Conduit.Create(doc, Ref(j["type"]).Id, Point(j["start"]), Point(j["end"]), Ref(j["level"]).Id);
                        if (j["diameter"] != null) c.get_Parameter(BuiltInParameter.RBS_CONDUIT_DIAMETER_PARAM).Set((double)j["diameter"]);
                        e = c;
                        break;
                    case "Elbow": e = doc.Create.NewElbowFitting(Con((string)j["connect"][0]), Con((string)j["connect"][1])); break;
                    case "Union": e = doc.Create.NewUnionFitting(Con((string)j["connect"][0]), Con((string)j["connect"][1])); break;
                    case "Tee": e = doc.Create.NewTeeFitting(Con((string)j["connect"][0]), Con((string)j["connect"][1]), Con((string)j["connect"][2])); break;
                    case "DuctType": e = DuctType.Create(doc, name); break;
                    case "Duct": e = Duct.Create(doc, ElementId.InvalidElementId, Ref(j["type"]).Id, Ref(j["level"]).Id, Point(j["start"]), Point(j["end"])); break;
                    case "CableTrayType": e = CableTrayType.Create(doc, name); break;
                    case "CableTray": e = CableTray.Create(doc, Ref(j["type"]).Id, Point(j["start"]), Point(j["end"]), Ref(j["level"]).Id); break;
                    case "Takeoff": e = doc.Create.NewTakeoffFitting(Con((string)j["connect"][0]), Ref(j["connect"][1]) as MEPCurve); break;
                    case "Element":
                        e = doc.AddElement(new Element { Category = Category.GetCategory(doc, (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)j["category"])) });
                        if (name != null) e.Name = name;
                        break;
                    case "FamilyInstance":
                        var bic = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)j["category"] ?? "INVALID");
                        string famName = (string)j["family"] ?? "Family", symName = (string)j["symbol"] ?? famName;
                        var part = j["partType"] != null ? (PartType)Enum.Parse(typeof(PartType), (string)j["partType"]) : PartType.Normal;
                        var fam = doc.AllElements().OfType<Family>().FirstOrDefault(f => f.Name == famName) ?? Family.Create(doc, famName, bic, part);
                        var sym = doc.AllElements().OfType<FamilySymbol>().FirstOrDefault(s => s.Family == fam && s.Name == symName) ?? FamilySymbol.Create(doc, fam, symName);
                        var fi = doc.Create.NewFamilyInstance(Point(j["point"]), sym, Ref(j["level"]) as Level, Structure.StructuralType.NonStructural);
                        // connectors listed in the file belong to this instance, relative to its point
                        foreach (JObject ct in j["connectors"] ?? new JArray())
                            fi.MEPModel.ConnectorManager.AddConnector(Point(j["point"]) + Point(ct["offset"]), Point(ct["direction"]), (double?)ct["radius"] ?? 0);
                        if (j["rotation"] != null) fi.Location.Rotate(Line.CreateUnbound(Point(j["point"]), XYZ.BasisZ), (double)j["rotation"]);
                        e = fi;
                        break;
                    default: throw new InvalidDataException("Unknown element class '" + cls + "' in " + path);
                }
                foreach (var p in (j["parameters"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>()) SetParameter(e, p.Name, p.Value, Ref);
                if (j["owner"] != null) doc.m_owners[e.Id] = (string)j["owner"];
                if (j["id"] != null) ids[(string)j["id"]] = e;
            }
            foreach (JArray pair in root["connections"] ?? new JArray()) Con((string)pair[0]).ConnectTo(Con((string)pair[1]));
            return doc;
        }

        /// <summary>"family": { "category", "partType", "parameters": [{name, storage, guid?, instance?}], "types": [{name, values: {param: value}}] }.</summary>
        private static void LoadFamilyPart(Document doc, JObject fam)
        {
            doc.IsFamilyDocument = true;
            if (fam["category"] != null) doc.FamilyCategory = (BuiltInCategory)Enum.Parse(typeof(BuiltInCategory), (string)fam["category"]);
            if (fam["partType"] != null) doc.FamilyPartType = (PartType)Enum.Parse(typeof(PartType), (string)fam["partType"]);
            var fm = doc.FamilyManager;
            foreach (JObject p in fam["parameters"] ?? new JArray())
                fm.AddParameter((string)p["name"], (StorageType)Enum.Parse(typeof(StorageType), (string)p["storage"] ?? "String"), p["guid"] != null ? Guid.Parse((string)p["guid"]) : (Guid?)null, (bool?)p["instance"] ?? false);
            foreach (JObject t in fam["types"] ?? new JArray())
            {
                fm.NewType((string)t["name"]);
                foreach (var v in (t["values"] as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                {
                    var fp = fm.get_Parameter(v.Name) ?? throw new InvalidDataException("Unknown family parameter " + v.Name);
                    switch (fp.StorageType)
                    {
                        case StorageType.Double: fm.Set(fp, (double)v.Value); break;
                        case StorageType.Integer: fm.Set(fp, (int)v.Value); break;
                        case StorageType.ElementId: fm.Set(fp, new ElementId((long)v.Value)); break;
                        default: fm.Set(fp, (string)v.Value); break;
                    }
                }
            }
        }

        private static XYZ Point(JToken t) => t == null ? XYZ.Zero : new XYZ((double)t[0], (double)t[1], (double)t[2]);

        private static void SetParameter(Element e, string name, JToken v, Func<JToken, Element> reference)
        {
            bool builtIn = Enum.TryParse(name, out BuiltInParameter bip);
            var p = e.LookupParameter(name) ?? (builtIn ? e.get_Parameter(bip) : null);
            if (p == null)
            {
                var storage = v.Type == JTokenType.Integer || v.Type == JTokenType.Boolean ? StorageType.Integer : v.Type == JTokenType.Float ? StorageType.Double : v.Type == JTokenType.Object ? StorageType.ElementId : StorageType.String;
                p = builtIn ? e.AddParameter(bip, storage) : e.AddParameter(name, storage);
            }
            if (v.Type == JTokenType.Null) return;
            bool ro = p.IsReadOnly;
            p.IsReadOnly = false;
            switch (p.StorageType)
            {
                case StorageType.String: p.Set((string)v); break;
                case StorageType.Integer: p.Set(v.Type == JTokenType.Boolean ? ((bool)v ? 1 : 0) : (int)v); break;
                case StorageType.Double: p.Set((double)v); break;
                case StorageType.ElementId: p.Set(reference(v["id"])?.Id ?? ElementId.InvalidElementId); break;
            }
            p.IsReadOnly = ro;
        }

        /// <summary>Writes the document in the same format: levels, standards, types, conduits, family instances (fittings with their connectors) and every connection.</summary>
        public static void Save(Document doc, string path)
        {
            string Id(Element e) => "e" + e.Id.Value;
            JArray P(XYZ p) => new JArray(p.X, p.Y, p.Z);
            var elements = new JArray();
            var done = new HashSet<ElementId>();
            var all = doc.AllElements().ToList();
            foreach (var e in all)
            {
                JObject j = null;
                switch (e)
                {
                    case Level l: j = new JObject { ["class"] = "Level", ["name"] = l.Name, ["elevation"] = l.Elevation }; break;
                    case ViewPlan v: j = new JObject { ["class"] = "ViewPlan", ["name"] = v.Name, ["level"] = v.LevelId.Value > 0 ? Id(doc.GetElement(v.LevelId)) : null, ["active"] = doc.ActiveView == v }; break;
                    case ConduitStandard s:
                        var sizes = new JArray();
                        foreach (var kv in ConduitSizeSettings.GetConduitSizeSettings(doc).Where(kv => kv.Key == s.Name))
                            foreach (var z in kv.Value) sizes.Add(new JArray(z.NominalDiameter, z.InnerDiameter, z.OuterDiameter, z.BendRadius));
                        j = new JObject { ["class"] = "ConduitStandard", ["name"] = s.Name, ["sizes"] = sizes };
                        break;
                    case ConduitType t: j = new JObject { ["class"] = "ConduitType", ["name"] = t.Name, ["standard"] = doc.GetElement(t.StandardId) is Element st ? Id(st) : null, ["bendRadius"] = t.BendRadius, ["family"] = t.FamilyName, ["unionLength"] = t.Union?.LookupParameter("Length")?.AsDouble() }; break;
                    case Conduit c:
                        var lc = ((LocationCurve)c.Location).Curve;
                        j = new JObject { ["class"] = "Conduit", ["type"] = Id(doc.GetElement(c.GetTypeId())), ["level"] = Id(doc.GetElement(c.LevelId)), ["start"] = P(lc.GetEndPoint(0)), ["end"] = P(lc.GetEndPoint(1)), ["diameter"] = c.Diameter };
                        break;
                    case FamilyInstance fi when fi.Symbol != null:
                        var cons = new JArray();
                        XYZ at = ((LocationPoint)fi.Location).Point;
                        foreach (var k in fi.MEPModel?.ConnectorManager.m_connectors ?? new List<Connector>())
                            cons.Add(new JObject { ["offset"] = P(k.Origin - at), ["direction"] = P(k.CoordinateSystem.BasisZ), ["radius"] = k.Radius });
                        j = new JObject { ["class"] = "FamilyInstance", ["category"] = fi.Category?.BuiltInCategory.ToString(), ["family"] = fi.Symbol.Family?.Name, ["symbol"] = fi.Symbol.Name, ["partType"] = ((PartType)(fi.Symbol.Family?.get_Parameter(BuiltInParameter.FAMILY_CONTENT_PART_TYPE)?.AsInteger() ?? 0)).ToString(), ["level"] = fi.LevelId.Value > 0 ? Id(doc.GetElement(fi.LevelId)) : null, ["point"] = P(at), ["connectors"] = cons };
                        break;
                }
                if (j == null) continue;
                j["id"] = Id(e);
                var pars = new JObject();
                foreach (var p in e.m_params.Where(p => !p.IsReadOnly && p.HasValue && p.Computed == null))
                    pars[p.Definition.Name] = p.StorageType == StorageType.String ? (JToken)p.AsString() : p.StorageType == StorageType.Integer ? p.AsInteger() : p.StorageType == StorageType.Double ? (JToken)p.AsDouble() : doc.GetElement(p.AsElementId()) is Element r ? new JObject { ["id"] = Id(r) } : null;
                foreach (var kv in pars.Properties().Where(x => x.Value.Type == JTokenType.Null).ToList()) kv.Remove();
                if (pars.Count > 0) j["parameters"] = pars;
                elements.Add(j);
                done.Add(e.Id);
            }
            var connections = new JArray();
            var seen = new HashSet<Connector>();
            foreach (var e in all.Where(x => done.Contains(x.Id)))
                foreach (var k in (e as MEPCurve)?.ConnectorManager.m_connectors ?? (e as FamilyInstance)?.MEPModel?.ConnectorManager.m_connectors ?? new List<Connector>())
                {
                    seen.Add(k);
                    foreach (Connector r in k.AllRefs)
                        if (!seen.Contains(r) && done.Contains(r.Owner.Id)) connections.Add(new JArray(Id(e) + ":" + k.Id, Id(r.Owner) + ":" + r.Id));
                }
            var root = new JObject { ["title"] = doc.Title, ["units"] = doc.DisplayUnitSystem == DisplayUnit.METRIC ? "metric" : "imperial", ["elements"] = elements, ["connections"] = connections };
            File.WriteAllText(path, root.ToString(Formatting.Indented));
        }
    }
}
