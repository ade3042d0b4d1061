// Stand-in for the CUDLR remote console: the [Command] attribute, Log to standard output, and
// Run, the console's part, which finds the static [Command] method by name and calls it with the
// words after it.
using System;
using System.Linq;
using System.Reflection;

namespace CUDLR
{
	[AttributeUsage( AttributeTargets.Method )]
	public sealed class CommandAttribute : Attribute
	{
		public string m_command;
		public string m_help;
		public bool m_runOnMainThread;

		public CommandAttribute( string cmd, string help, bool runOnMainThread = true )
		{
			m_command = cmd;
			m_help = help;
			m_runOnMainThread = runOnMainThread;
		}
	}

	public static class Console
	{
		public static void Log( string str, bool logToUnity )
		{
			System.Console.WriteLine( str );
		}

		public static void Run( string line )
		{
			var words = line.Split( ' ', StringSplitOptions.RemoveEmptyEntries );
			if( words.Length == 0 )
				return;
			var own = typeof( CommandAttribute ).Assembly.GetName().Name;
			var method = AppDomain.CurrentDomain.GetAssemblies()
				.Where( a => a.GetReferencedAssemblies().Any( r => r.Name == own ) )
				.SelectMany( a => a.GetTypes() )
				.SelectMany( t => t.GetMethods( BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) )
				.FirstOrDefault( m => m.GetCustomAttribute<CommandAttribute>()?.m_command == words[ 0 ] );
			if( method == null )
			{
				System.Console.WriteLine( "unknown command: " + words[ 0 ] );
				return;
			}
			var args = words.Skip( 1 ).ToArray();
			method.Invoke( null, method.GetParameters().Length == 0 ? null : new object[] { args } );
		}
	}
}
