/*
 * Parses the process command line once, on first use, into a map from each dash-prefixed option to
 * its position. It then answers lookups for the plain arguments that follow an option.
 */
using System.Collections.Generic;


namespace BradaLia
{
	public class CmdArgs
	{
		private static CmdArgs s_Instance;

		private string[] m_CmdLineArgs;
		private Dictionary<string, int> m_OptionsDict = new Dictionary<string, int>();

		public CmdArgs()
		{
			m_CmdLineArgs = System.Environment.GetCommandLineArgs();
			for (int i = 0; i < m_CmdLineArgs.Length; i++)
			{
				// Lone dashes and option tokens are nulled so that they end the run of arguments
				// gathered for an earlier option.
				if (m_CmdLineArgs[i] == "--" || m_CmdLineArgs[i] == "-")
				{
					m_CmdLineArgs[i] = null;
				}
				else if (m_CmdLineArgs[i].StartsWith("--"))
				{
					AddOption(m_CmdLineArgs[i], i);
					m_CmdLineArgs[i] = null;
				}
				else if (m_CmdLineArgs[i].StartsWith("-"))
				{
					AddOption(m_CmdLineArgs[i], i);
					m_CmdLineArgs[i] = null;
				}
			}
		}


		static CmdArgs Instance
		{
			get
			{
				if (s_Instance == null)
					s_Instance = new CmdArgs();
				return s_Instance;
			}
		}

		void AddOption(string option, int index)
		{
			if (m_OptionsDict.ContainsKey(option) == false)
			{
				// For a repeated option, the first position wins.
				m_OptionsDict[option] = index;
			}
		}


		/// <summary>
		/// For example, with the args "app -f a b -v", GetOptionArgs("-f") gives [a, b], and with
		/// count 1 it gives [a]. An option followed directly by another gives an empty list, and an
		/// unknown option gives null.
		/// </summary>
		public static List<string> GetOptionArgs(string option, int count = 9999)
		{
			if (Instance.m_OptionsDict.ContainsKey(option))
			{
				List<string> l = new List<string>();
				int i = 0;
				while (++i <= count)
				{
					int j = Instance.m_OptionsDict[option] + i;
					if (j >= Instance.m_CmdLineArgs.Length || Instance.m_CmdLineArgs[j] == null)
						break;
					l.Add(Instance.m_CmdLineArgs[j]);
				}
				return l;
			}
			return null;
		}

		public static bool ExistOption(string option)
		{
			return Instance.m_OptionsDict.ContainsKey(option);
		}
	}
}
