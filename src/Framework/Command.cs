/*
 * Declares the attribute that marks admin command methods, the abstract context through which
 * commands log output, and Command. Command pairs an attribute's name and help text with the
 * delegate to invoke.
 */
using System;

namespace Framework {
	[AttributeUsage(AttributeTargets.Method)]
	public class CommandAttribute : Attribute {
		public string command;
		public string helpText;

		public CommandAttribute(string _command, string _helpText) {
			command = _command;
			helpText = _helpText;
		}
	}

	public abstract class CommandContext {
		public abstract void Log(string message);
	}

	public class Command {
		CommandAttribute commandAttr;

		public Command(CommandAttribute _commandAttr, CommandDelegate _commandAction) {
			commandAttr = _commandAttr;
			commandAction = _commandAction;
		}

		public string Name => commandAttr.command;
		public string HelpText => commandAttr.helpText;
		/// <summary>
		/// Public and settable after construction, so the action a name maps to can be replaced.
		/// </summary>
		public CommandDelegate commandAction;

		public delegate void CommandDelegate(string[] args, AdminCommandManager commandManager, CommandContext commandContext);

		/// <summary>
		/// Shape for commands without arguments; AdminCommandManager wraps these into
		/// CommandDelegate.
		/// </summary>
		public delegate void NoArgsCommandDelegate(AdminCommandManager commandManager, CommandContext commandContext);
	}
}
