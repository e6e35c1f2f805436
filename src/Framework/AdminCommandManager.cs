/*
 * Builds a name-to-command table by scanning every public static method in the executing assembly
 * for a CommandAttribute. Each match is wrapped in a Command.CommandDelegate. Methods that fit
 * neither delegate shape are skipped, and a repeated name is logged and ignored, so the first one
 * found is kept.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Framework {
	public class AdminCommandManager {
		public Dictionary<string, Command> commands = new Dictionary<string, Command>();

		public AdminCommandManager() {
			foreach (Type type in Assembly.GetExecutingAssembly().GetTypes()) {
				foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public)) {
					var attrs = method.GetCustomAttributes(typeof(CommandAttribute), true) as CommandAttribute[];
					if (attrs.Length == 0) continue;

					var commandDelegate = CreateDelegate(method);
					if (commandDelegate == null) continue;

					// Checked before Add because Dictionary.Add throws on a repeated key.
					if (commands.ContainsKey(attrs[0].command)) {
						Debug.LogError("WebConsole: Error, duplicate debug command '" + attrs[0].command + "' found. Ignoring.");
						continue;
					}
					commands.Add(attrs[0].command, new Command(attrs[0], commandDelegate));
				}
			}
		}

		/// <summary>
		/// Tries the (args, manager, context) shape first, then adapts a (manager, context) method
		/// with a lambda that drops args. Returns null when neither binds, because
		/// throwOnBindFailure is false.
		/// </summary>
		public virtual Command.CommandDelegate CreateDelegate(MethodInfo method) {
			var commandDelegate = Delegate.CreateDelegate(typeof(Command.CommandDelegate), method, false) as Command.CommandDelegate;
			if (commandDelegate == null) {
				var noArgsCommand = Delegate.CreateDelegate(typeof(Command.NoArgsCommandDelegate), method, false) as Command.NoArgsCommandDelegate;
				if (noArgsCommand != null) commandDelegate = (args, commandManager, commandContext) => noArgsCommand(commandManager, commandContext);
			}
			return commandDelegate;
		}
	}
}
