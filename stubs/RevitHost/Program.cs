// Example of the CAD host's part (a stand-in for Revit.exe, not the host itself): it reads an add-in
// manifest, loads the add-in assembly, calls OnStartup with the stand-in UIControlledApplication and
// reports what was registered, opens a model file, raises the document-opened and view-activated
// events, runs a named command with the picks given on the command line, prints the resulting
// elements and calls OnShutdown. Each step is caught and reported on its own.
//
// usage: mono RevitHost.exe <manifest.addin> <model.json> [command] [picks...]
//   command  the manifest command's Name, FullClassName or AddInId, a ribbon button's name or class,
//            or a command class of the add-in assembly
//   picks    <id>[@x,y,z]   the user clicks the element (at that point)
//            /              Finish: ends a multiple pick
//            sel=<id>,<id>  the elements selected before the command runs
//            answer=<name>  the answer to the next task dialog (Ok, Yes, No, Cancel, Close, CommandLink1..4)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;

namespace RevitHost
{
    /// <summary>One AddIn entry of a manifest.</summary>
    internal class ManifestEntry
    {
        public string Type;
        public string Name;
        public string AssemblyPath;
        public string FullClassName;
        public Guid AddInId;
    }

    internal static class Program
    {
        private static int s_failures;

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.WriteLine("usage: mono RevitHost.exe <manifest.addin> <model.json> [command] [picks...]");
                return 2;
            }
            string manifestPath = Path.GetFullPath(args[0]);
            string modelPath = Path.GetFullPath(args[1]);
            string commandName = args.Length > 2 ? args[2] : null;
            string[] picks = args.Skip(3).ToArray();

            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromLoadedOrAddInFolder;

            var application = new Application();
            var uiControlled = new UIControlledApplication(application);
            var uiApplication = new UIApplication(application);
            var applications = new List<KeyValuePair<ManifestEntry, IExternalApplication>>();
            List<ManifestEntry> entries = new List<ManifestEntry>();
            Assembly addIn = null;

            Step("read manifest " + manifestPath, () =>
            {
                // Only the one manifest named on the command line is read, whereas Revit itself
                // reads every .addin file it finds in its add-in folders.
                entries = ReadManifest(manifestPath);
                foreach (ManifestEntry e in entries)
                    Console.WriteLine("  {0} {1}: {2} in {3} ({4})", e.Type, e.Name, e.FullClassName, e.AssemblyPath, e.AddInId);
            });

            foreach (var byAssembly in entries.GroupBy(e => e.AssemblyPath))
            {
                Assembly assembly = null;
                Step("load " + byAssembly.Key, () => assembly = Assembly.LoadFrom(byAssembly.Key));
                if (assembly == null)
                    continue;
                addIn = addIn ?? assembly;
                foreach (ManifestEntry entry in byAssembly)
                {
                    Attempt(entry.Type + " " + entry.FullClassName, () =>
                    {
                        Type type = assembly.GetType(entry.FullClassName, true);
                        if (entry.Type == "Command")
                        {
                            RevitCommandId.RegisterExternalCommand(entry.AddInId.ToString(), type);
                            Console.WriteLine("  command {0} -> {1}", entry.AddInId, type.FullName);
                        }
                        else
                        {
                            application.ActiveAddInId = new AddInId(entry.AddInId);
                            applications.Add(new KeyValuePair<ManifestEntry, IExternalApplication>(entry, (IExternalApplication)Activator.CreateInstance(type)));
                            Console.WriteLine("  application " + type.FullName);
                        }
                    });
                }
            }

            foreach (var app in applications)
            {
                Step("OnStartup " + app.Key.FullClassName, () =>
                {
                    application.ActiveAddInId = new AddInId(app.Key.AddInId);
                    Console.WriteLine("  result: " + app.Value.OnStartup(uiControlled));
                });
            }
            Step("ApplicationInitialized", () => uiControlled.ControlledApplication.RaiseApplicationInitialized());
            Step("report registrations", () => ReportRegistrations(application, uiControlled, uiApplication));
            PrintHostRecord(uiApplication);

            var changed = new ChangeLog();
            application.DocumentChanged += changed.OnDocumentChanged;

            Document document = null;
            Step("open model " + modelPath + " (DocumentOpened, ViewActivated)", () =>
            {
                UIDocument uiDocument = uiApplication.OpenAndActivateDocument(modelPath);
                document = uiDocument.Document;
                Console.WriteLine("  document '{0}': {1} elements, active view '{2}'", document.Title,
                    new FilteredElementCollector(document).ToElementIds().Count, document.ActiveView?.Name);
                foreach (Element e in new FilteredElementCollector(document).WhereElementIsNotElementType().Where(e => e.Location != null).Take(50))
                    Console.WriteLine("    " + DescribeElement(e));
            });
            PrintHostRecord(uiApplication);
            Step("idle", () => uiApplication.RaiseIdling());
            PrintHostRecord(uiApplication);

            if (commandName != null && document != null)
            {
                Step("run command " + commandName + (picks.Length > 0 ? " with " + string.Join(" ", picks) : ""), () =>
                {
                    Type commandType = FindCommand(commandName, entries, uiControlled, addIn);
                    ManifestEntry manifestCommand = entries.FirstOrDefault(e => e.Type == "Command" && e.FullClassName == commandType.FullName);
                    if (manifestCommand != null)
                        application.ActiveAddInId = new AddInId(manifestCommand.AddInId);
                    QueuePicks(uiApplication.ActiveUIDocument, picks);
                    changed.Clear();
                    // The command is built and run straight from the command line, together with
                    // the picks queued just above. In Revit a command runs only when the user
                    // starts it from the UI, and the user makes the picks interactively.
                    var command = (IExternalCommand)Activator.CreateInstance(commandType, true);
                    string message = "";
                    Result result = uiApplication.RunExternalCommand(command, ref message, new ElementSet());
                    Console.WriteLine("  result: {0}{1}", result, string.IsNullOrEmpty(message) ? "" : " (" + message + ")");
                    PrintHostRecord(uiApplication);
                    PrintChanges(document, changed);
                });
                Step("idle", () => uiApplication.RaiseIdling());
                PrintHostRecord(uiApplication);
            }

            Step("ApplicationClosing", () => uiApplication.RaiseApplicationClosing());
            foreach (var app in applications)
            {
                Step("OnShutdown " + app.Key.FullClassName, () =>
                {
                    application.ActiveAddInId = new AddInId(app.Key.AddInId);
                    Console.WriteLine("  result: " + app.Value.OnShutdown(uiControlled));
                });
            }
            PrintHostRecord(uiApplication);
            Console.WriteLine(s_failures == 0 ? "done" : "done, " + s_failures + " step(s) failed");
            return s_failures == 0 ? 0 : 1;
        }

        /// <summary>Runs one step; an exception is printed (with its inner ones) and the run goes on.</summary>
        private static void Step(string name, Action action)
        {
            Console.WriteLine("== " + name);
            try
            {
                action();
            }
            catch (Exception ex)
            {
                s_failures++;
                Console.WriteLine("  FAILED: " + Describe(ex));
            }
        }

        /// <summary>One item of a step; a failure is printed and counted and the step goes on.</summary>
        private static void Attempt(string name, Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                s_failures++;
                Console.WriteLine("  FAILED " + name + ": " + Describe(ex));
            }
        }

        private static string Describe(Exception ex)
        {
            if (ex is TargetInvocationException && ex.InnerException != null)
                return Describe(ex.InnerException);
            string text = ex.GetType().FullName + ": " + ex.Message;
            if (ex is FileNotFoundException fnf && fnf.FileName != null)
                text += " [" + fnf.FileName + "]";
            if (ex is ReflectionTypeLoadException rtl)
                text += string.Concat(rtl.LoaderExceptions.Where(l => l != null).Select(l => " | " + Describe(l)));
            if (ex.InnerException != null)
                text += " <- " + Describe(ex.InnerException);
            string frame = ex.StackTrace?.Split('\n').FirstOrDefault()?.Trim();
            return frame == null ? text : text + Environment.NewLine + "    " + frame;
        }

        private static List<ManifestEntry> ReadManifest(string path)
        {
            string folder = Path.GetDirectoryName(path);
            var result = new List<ManifestEntry>();
            foreach (XElement addIn in XDocument.Load(path).Descendants("AddIn"))
            {
                string assembly = (string)addIn.Element("Assembly");
                // An entry with neither AddInId nor ClientId gets a new random Guid here, so it
                // still loads, under a different id on each run. Revit reports such an entry as
                // invalid and does not load it.
                string id = (string)addIn.Element("AddInId") ?? (string)addIn.Element("ClientId");
                result.Add(new ManifestEntry
                {
                    Type = (string)addIn.Attribute("Type"),
                    Name = (string)addIn.Element("Name") ?? (string)addIn.Element("Text"),
                    AssemblyPath = Path.IsPathRooted(assembly) ? assembly : Path.GetFullPath(Path.Combine(folder, assembly)),
                    FullClassName = (string)addIn.Element("FullClassName"),
                    AddInId = id == null ? Guid.NewGuid() : new Guid(id)
                });
            }
            return result;
        }

        private static Assembly ResolveFromLoadedOrAddInFolder(object sender, ResolveEventArgs args)
        {
            var name = new AssemblyName(args.Name);
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name.Name);
            if (loaded != null)
                return loaded;
            string folder = args.RequestingAssembly == null ? null : Path.GetDirectoryName(args.RequestingAssembly.Location);
            string candidate = folder == null ? null : Path.Combine(folder, name.Name + ".dll");
            return candidate != null && File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
        }

        private static void ReportRegistrations(Application application, UIControlledApplication uiControlled, UIApplication uiApplication)
        {
            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
            {
                Console.WriteLine("  tab '{0}'", tab.Id);
                foreach (RibbonPanel panel in uiControlled.GetRibbonPanels(tab.Id))
                {
                    Console.WriteLine("    panel '{0}'{1}", panel.Name, panel.Visible ? "" : " (hidden)");
                    foreach (RibbonItem item in panel.GetItems())
                        PrintItem(item, "      ");
                }
            }
            foreach (DockablePane pane in uiApplication.GetRegisteredDockablePanes())
                Console.WriteLine("  pane '{0}' {1} provider {2}{3}", pane.GetTitle(), pane.Id.Guid, pane.Provider.GetType().FullName,
                    pane.ProviderData?.InitialState == null ? "" : " docked " + pane.ProviderData.InitialState.DockPosition);
            foreach (var subscription in uiApplication.GetEventSubscriptions().Where(s => s.Value > 0))
                Console.WriteLine("  UI event {0}: {1} handler(s)", subscription.Key, subscription.Value);
            PrintEventFields(application, "application");
            PrintEventFields(uiControlled.ControlledApplication, "controlled application");
            foreach (UpdaterInfo updater in UpdaterRegistry.GetRegisteredUpdaterInfos())
                Console.WriteLine("  updater '{0}' {1}", updater.UpdaterName, updater.AdditionalInformation);
        }

        private static void PrintItem(RibbonItem item, string indent)
        {
            var push = item as PushButton;
            var pulldown = item as PulldownButton;
            Console.WriteLine("{0}{1} '{2}'{3}{4}", indent, item.ItemType, item.Name,
                item is RibbonButton button ? " \"" + button.ItemText?.Replace("\r", "").Replace("\n", " ") + "\"" : "",
                push != null ? " -> " + push.ClassName : "");
            if (pulldown != null)
                foreach (RibbonItem sub in pulldown.GetItems())
                    PrintItem(sub, indent + "  ");
        }

        /// <summary>The host's own events: each event field with handlers, by reflection.</summary>
        private static void PrintEventFields(object source, string label)
        {
            foreach (FieldInfo field in source.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                if (!typeof(Delegate).IsAssignableFrom(field.FieldType))
                    continue;
                var handlers = field.GetValue(source) as Delegate;
                // The stand-in UI session's own handlers (it keeps the active document) are not the add-in's.
                int count = handlers?.GetInvocationList().Count(d => d.Method.DeclaringType?.Assembly != typeof(UIApplication).Assembly) ?? 0;
                if (count > 0)
                    Console.WriteLine("  {0} event {1}: {2} handler(s)", label, field.Name, count);
            }
        }

        private static Type FindCommand(string name, List<ManifestEntry> entries, UIControlledApplication uiControlled, Assembly addIn)
        {
            ManifestEntry entry = entries.FirstOrDefault(e => e.Type == "Command" &&
                (e.Name == name || e.FullClassName == name || e.AddInId.ToString().Equals(name, StringComparison.OrdinalIgnoreCase)));
            if (entry != null)
                return Assembly.LoadFrom(entry.AssemblyPath).GetType(entry.FullClassName, true);

            foreach (Autodesk.Windows.RibbonTab tab in Autodesk.Windows.ComponentManager.Ribbon.Tabs)
                foreach (RibbonPanel panel in uiControlled.GetRibbonPanels(tab.Id))
                    foreach (PushButton button in panel.GetItems().SelectMany(i => i is PulldownButton p ? p.GetItems() : new List<RibbonItem> { i }).OfType<PushButton>())
                        if (button.Name == name || button.ItemText?.Replace('\n', ' ') == name || button.ClassName == name)
                            return Assembly.LoadFrom(button.AssemblyName).GetType(button.ClassName, true);

            Type[] types;
            try
            {
                types = addIn?.GetTypes() ?? new Type[0];
            }
            catch (ReflectionTypeLoadException ex)
            {
                // Types that name a missing assembly (WPF under Mono) can't load; the rest can.
                types = ex.Types.Where(t => t != null).ToArray();
            }
            Type type = types.FirstOrDefault(t => typeof(IExternalCommand).IsAssignableFrom(t) && (t.FullName == name || t.Name == name));
            if (type == null)
                throw new ArgumentException("No command named " + name + " in the manifest, the ribbon or the add-in.");
            return type;
        }

        private static void QueuePicks(UIDocument uiDocument, string[] picks)
        {
            foreach (string pick in picks)
            {
                if (pick == "/")
                {
                    uiDocument.Selection.EnqueuePick((Reference)null);
                }
                else if (pick.StartsWith("sel=", StringComparison.Ordinal))
                {
                    uiDocument.Selection.SetElementIds(pick.Substring(4).Split(',').Select(s => new ElementId(int.Parse(s, CultureInfo.InvariantCulture))).ToList());
                }
                else if (pick.StartsWith("answer=", StringComparison.Ordinal))
                {
                    TaskDialog.Answers.Enqueue((TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), pick.Substring(7), true));
                }
                else if (pick.StartsWith("@", StringComparison.Ordinal))
                {
                    double[] c = pick.Substring(1).Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    uiDocument.Selection.EnqueuePick(new XYZ(c[0], c[1], c[2]));
                }
                else
                {
                    string[] parts = pick.Split('@');
                    XYZ point = null;
                    if (parts.Length > 1)
                    {
                        double[] c = parts[1].Split(',').Select(s => double.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                        point = new XYZ(c[0], c[1], c[2]);
                    }
                    uiDocument.Selection.EnqueuePick(new ElementId(int.Parse(parts[0], CultureInfo.InvariantCulture)), point);
                }
            }
        }

        /// <summary>Dialogs shown and what the host did on its own since the last call.</summary>
        private static void PrintHostRecord(UIApplication uiApplication)
        {
            foreach (TaskDialog dialog in TaskDialog.Shown)
                Console.WriteLine("  task dialog " + dialog);
            TaskDialog.Shown.Clear();
            foreach (string line in uiApplication.TakeHostLog())
                Console.WriteLine("  host: " + line);
        }

        private static void PrintChanges(Document document, ChangeLog changed)
        {
            Console.WriteLine("  added {0}, modified {1}, deleted {2}", changed.Added.Count, changed.Modified.Count, changed.Deleted.Count);
            foreach (ElementId id in changed.Added.Concat(changed.Modified))
            {
                Element e = document.GetElement(id);
                if (e != null)
                    Console.WriteLine("    {0} {1}", changed.Added.Contains(id) ? "+" : "~", DescribeElement(e));
            }
            foreach (ElementId id in changed.Deleted)
                Console.WriteLine("    - {0}", id);
        }

        private static string DescribeElement(Element e)
        {
            string text = e.Id + " " + e.GetType().Name + " [" + e.Category?.Name + "] '" + e.Name + "'";
            if (e.Location is LocationCurve lc && lc.Curve != null)
                text += " " + Format(lc.Curve.GetEndPoint(0)) + "-" + Format(lc.Curve.GetEndPoint(1)) + " L=" + lc.Curve.Length.ToString("0.###", CultureInfo.InvariantCulture);
            else if (e.Location is LocationPoint lp && lp.Point != null)
                text += " at " + Format(lp.Point);
            var values = e.Parameters.Cast<Parameter>()
                .Where(p => p.HasValue && p.StorageType == StorageType.String && !string.IsNullOrEmpty(p.AsString()))
                .Select(p => p.Definition.Name + "=" + p.AsString());
            string joined = string.Join("; ", values);
            return joined.Length == 0 ? text : text + " {" + joined + "}";
        }

        private static string Format(XYZ p) => string.Format(CultureInfo.InvariantCulture, "({0:0.###},{1:0.###},{2:0.###})", p.X, p.Y, p.Z);

        /// <summary>The ids the document's transactions added, modified and deleted.</summary>
        private class ChangeLog
        {
            public readonly List<ElementId> Added = new List<ElementId>();
            public readonly List<ElementId> Modified = new List<ElementId>();
            public readonly List<ElementId> Deleted = new List<ElementId>();

            public void Clear()
            {
                Added.Clear();
                Modified.Clear();
                Deleted.Clear();
            }

            public void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
            {
                Added.AddRange(e.GetAddedElementIds().Where(id => !Added.Contains(id)));
                Modified.AddRange(e.GetModifiedElementIds().Where(id => !Modified.Contains(id) && !Added.Contains(id)));
                Deleted.AddRange(e.GetDeletedElementIds().Where(id => !Deleted.Contains(id)));
            }
        }
    }
}
