// Stand-in for the CAD host's UI API (RevitAPIUI.dll): command ids. The host registers the commands of
// the add-in manifests it loaded (stand-in: RegisterExternalCommand); LookupCommandId finds them by
// name, null when there is none.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.UI
{
    /// <summary>The id of a command the host can run or post.</summary>
    public class RevitCommandId
    {
        private static readonly Dictionary<string, RevitCommandId> s_commands = new Dictionary<string, RevitCommandId>(StringComparer.OrdinalIgnoreCase);

        private RevitCommandId(string name, Type commandType)
        {
            Name = name;
            CommandType = commandType;
        }

        internal string Name { get; }

        /// <summary>Stand-in: the external command class behind this id.</summary>
        internal Type CommandType { get; }

        /// <summary>The command registered under this name, or null.</summary>
        public static RevitCommandId LookupCommandId(string name)
        {
            if (name == null) return null;
            return s_commands.TryGetValue(name, out RevitCommandId id) ? id : null;
        }

        /// <summary>Stand-in: the host registers an external command of a loaded manifest under its name.</summary>
        public static RevitCommandId RegisterExternalCommand(string name, Type commandType)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("The command name is empty.", nameof(name));
            if (commandType == null || !typeof(IExternalCommand).IsAssignableFrom(commandType))
                throw new ArgumentException("The class is not an external command.", nameof(commandType));
            RevitCommandId id = new RevitCommandId(name, commandType);
            s_commands[name] = id;
            return id;
        }
    }
}
