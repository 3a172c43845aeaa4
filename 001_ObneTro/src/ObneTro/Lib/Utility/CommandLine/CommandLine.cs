/*
 * Reads the process's command-line tokens once and looks up "-key value" pairs in a token array.
 */
namespace ObneTro.Lib.Utility.CommandLine
{
	using ObneTro.Lib.Unity.Log;
	using UnityEngine;
	using System;
	using System.Collections.Generic;

	public static class CommandLine
	{

		static String[] args;

		static CommandLine(){
			args = Environment.GetCommandLineArgs();

		}

		/// <summary>
		/// Returns a copy and empties the stored array, so only the first call sees the tokens.
		/// </summary>
		public static string[] GetArgs(){
			String[] returnArgs = new string[args.Length];

			Array.Copy(args, returnArgs ,args.Length);
			args = new string[0];

			return returnArgs;
		}


		public static Dictionary<string, string> GetParameter(string[] args, List<string> keys){
			Dictionary<string, string> commandLineArgs = new Dictionary<string, string>();
			foreach(String key in keys){
				String check = "-"+key;
				int pos = Array.IndexOf(args, check);

				Logging.Log("CommandLine: Found key " + check + " at index "+ pos);

				if(pos == -1){
					commandLineArgs.Add(key, null);
					continue;
				}
				// For example, {"-mode","test"} with keys {"mode","port"} gives mode="test" and
				// port=null; a key that is the last token also gets null.
				commandLineArgs.Add(key, pos + 1 < args.Length ? args[pos+1] : null);

			} 			
			return commandLineArgs;		
		}



	}
}
