#region Using directives

using System;

#endregion

namespace Brewing.CommandLineParser
{
	[Flags]
	public enum ArgumentType
	{
		Required = 1,
		Unique = 2,
		Multiple = 4,
		AtMostOnce = 0,
		LastOccurenceWins = Multiple,
		MultipleUnique = Multiple | Unique
	}

	public delegate void ErrorReporter( string message );
}
