/*
 * Fills the public instance fields of a destination object from command-line strings, using the
 * ArgumentAttribute and DefaultArgumentAttribute markings that it finds by reflection.
 * ParseArgumentsWithUsage maps each argument to a field through FindField and sets a bool or
 * string value. It also records every field it meets in a seen list, which drives the duplicate
 * and required checks. Each error is written to the console as it is found, and if any occurred,
 * Usage lists all marked fields once at the end.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

#endregion

namespace Brewing.CommandLineParser
{
	/// <summary>
	/// AtMostOnce sets no bit, so its field is optional and a repeat counts as a duplicate.
	/// LastOccurenceWins shares the Multiple bit, so repeats pass the duplicate check and each
	/// SetValue overwrites the previous one.
	/// </summary>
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

	/// <summary>
	/// Parser binds this to Console.WriteLine.
	/// </summary>
	public delegate void ErrorReporter( string message );

	/// <summary>
	/// Marks a public field as a command line switch: /name:value for a string field, /name for a bool field.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public class ArgumentAttribute : Attribute
	{
		private ArgumentType type;
		private string helpText;

		public ArgumentAttribute( ArgumentType type )
		{
			this.type = type;
		}

		public ArgumentType Type
		{
			get { return type; }
		}

		public string HelpText
		{
			get { return helpText; }
			set { helpText = value; }
		}
	}

	/// <summary>
	/// Marks the one field that takes the argument given without a switch.
	/// </summary>
	[AttributeUsage( AttributeTargets.Field )]
	public class DefaultArgumentAttribute : ArgumentAttribute
	{
		/// <summary>
		/// FindField matches this attribute only in its default-argument search, so the marked
		/// field can't also be set by /name.
		/// </summary>
		public DefaultArgumentAttribute( ArgumentType type ) : base( type )
		{
		}
	}

	public class Parser
	{
		/// <summary>
		/// Fills the marked fields of destination from the arguments.  On an error, or on /?, reports the error,
		/// prints the usage and returns false.
		/// </summary>
		public static bool ParseArgumentsWithUsage( string[] arguments, object destination )
		{
			ErrorReporter reporter = new ErrorReporter( Console.WriteLine );
			FieldInfo[] fields = destination.GetType().GetFields( BindingFlags.Public | BindingFlags.Instance );
			List<FieldInfo> seen = new List<FieldInfo>();
			bool parsed = true;

			foreach ( string argument in arguments )
			{
				// Stops at once; fields already set keep their values, and the required check and
				// the usage text still run.
				if ( argument == "/?" || argument == "-?" )
				{
					parsed = false;
					break;
				}

				FieldInfo field = null;
				string value = argument;
				string flag = "";
				// "/output:C:\out" splits at the first colon into name "output" and value
				// "C:\out", so later colons stay in the value. "/processSessions-" has no colon,
				// so value is null and the trailing "-" becomes the flag. Names are then compared
				// with field names case-sensitively.
				if ( argument.StartsWith( "/" ) || argument.StartsWith( "-" ) )
				{
					int colon = argument.IndexOf( ':' );
					string name = colon < 0 ? argument.Substring( 1 ) : argument.Substring( 1, colon - 1 );
					value = colon < 0 ? null : argument.Substring( colon + 1 );
					if ( name.EndsWith( "+" ) || name.EndsWith( "-" ) )
					{
						flag = name.Substring( name.Length - 1 );
						name = name.Substring( 0, name.Length - 1 );
					}
					field = FindField( fields, name, false );
				}
				// An unmatched "/" argument, or any plain one, is given whole to the default
				// field; an argument starting with "-" never is.
				if ( field == null && !argument.StartsWith( "-" ) )
				{
					field = FindField( fields, null, true );
					value = argument;
					flag = "";
				}
				if ( field == null )
				{
					reporter( "Unrecognized command line argument '" + argument + "'" );
					parsed = false;
					continue;
				}

				ArgumentAttribute attribute = (ArgumentAttribute)Attribute.GetCustomAttribute( field, typeof( ArgumentAttribute ) );
				// Without the Multiple bit, a repeat is rejected and the first value is kept.
				if ( seen.Contains( field ) && ( attribute.Type & ArgumentType.Multiple ) == 0 )
				{
					reporter( "Duplicate '" + field.Name + "' argument" );
					parsed = false;
				}
				else if ( field.FieldType == typeof( bool ) && value == null )
				{
					// A bool takes no colon value. "/processSessions:true" falls to the error
					// branch, while a bare switch or one with "+" gives true and "-" gives false.
					field.SetValue( destination, flag != "-" );
				}
				else if ( field.FieldType == typeof( string ) && flag == "" && !String.IsNullOrEmpty( value ) )
				{
					// A string needs a non-empty value and no +/- flag, so "/suffix:" and
					// "/suffix" are both errors.
					field.SetValue( destination, value );
				}
				else
				{
					// Fields of any type other than bool or string always end here.
					reporter( "Bad or missing value for argument '" + argument + "'" );
					parsed = false;
				}
				// The field is added even after an error, so a rejected value still counts as
				// given for the duplicate and required checks.
				seen.Add( field );
			}

			foreach ( FieldInfo field in fields )
			{
				ArgumentAttribute attribute = (ArgumentAttribute)Attribute.GetCustomAttribute( field, typeof( ArgumentAttribute ) );
				if ( attribute != null && ( attribute.Type & ArgumentType.Required ) != 0 && !seen.Contains( field ) )
				{
					reporter( "Missing required argument '" + field.Name + "'" );
					parsed = false;
				}
			}

			if ( !parsed )
			{
				Console.WriteLine( Usage( fields ) );
			}
			return parsed;
		}

		/// <summary>
		/// The default argument's field, or the switch's field of that name
		/// </summary>
		private static FieldInfo FindField( FieldInfo[] fields, string name, bool isDefault )
		{
			foreach ( FieldInfo field in fields )
			{
				Attribute attribute = Attribute.GetCustomAttribute( field, typeof( ArgumentAttribute ) );
				// With isDefault, the name is ignored and the first default-marked field in
				// GetFields order is returned.
				if ( attribute != null && ( attribute is DefaultArgumentAttribute ) == isDefault && ( isDefault || field.Name == name ) )
				{
					return field;
				}
			}
			return null;
		}

		/// <summary>
		/// Each field's switch and help text
		/// </summary>
		private static string Usage( FieldInfo[] fields )
		{
			StringBuilder usage = new StringBuilder( "Usage:" );
			foreach ( FieldInfo field in fields )
			{
				ArgumentAttribute attribute = (ArgumentAttribute)Attribute.GetCustomAttribute( field, typeof( ArgumentAttribute ) );
				if ( attribute == null )
				{
					continue;
				}
				// Produces entries such as "/suffix:<string>", "/processSessions[+|-]" or
				// "<files>".
				string name = attribute is DefaultArgumentAttribute ? "<" + field.Name + ">" : "/" + field.Name + ( field.FieldType == typeof( bool ) ? "[+|-]" : ":<string>" );
				usage.Append( Environment.NewLine + "    " + name + "  " + attribute.HelpText );
			}
			return usage.ToString();
		}
	}
}
