/*
 * Shortens Italian text through four cumulative levels and rewrites accented vowels as a vowel
 * plus apostrophe. Levels 1, 2 and 4 chain literal, case-sensitive StringBuilder replacements that
 * match substrings anywhere, even inside words; level 3 rebuilds the text word by word. Later
 * patterns assume what earlier steps leave behind.
 */
using System;
using System.Text;

namespace LanleTo.Core.Localization.Reducer
{
	public class Italian : IRedCmd , IConvCmd
	{
		
		/// <summary>
		/// Levels are cumulative and run in order, each working on the previous output: L4
		/// applies all four steps.
		/// </summary>
		public string Reduce(ReduceLevel level,string text)
		{
			if(level>=ReduceLevel.L1)
				text=level1(text);
			if(level>=ReduceLevel.L2)
				text=level2(text);
			if(level>=ReduceLevel.L3)
				text=level3(text);
			if(level>=ReduceLevel.L4)
				text=level4(text);
			return text;
		}
		
		public string Convert(string text)
		{
			// Grave and acute forms, upper and lower case, map to the same pair, e.g. "più"
			// becomes "piu'".
			StringBuilder sb=new StringBuilder(text);

			sb.Replace("À","A'");

			sb.Replace("Á","A'");

			sb.Replace("à","a'");

			sb.Replace("á","a'");

			sb.Replace("È","E'");

			sb.Replace("É","E'");

			sb.Replace("è","e'");

			sb.Replace("é","e'");

			sb.Replace("Ì","I'");

			sb.Replace("Í","I'");

			sb.Replace("ì","i'");

			sb.Replace("í","i'");

			sb.Replace("Ò","O'");

			sb.Replace("Ó","O'");

			sb.Replace("ò","o'");

			sb.Replace("ó","o'");

			sb.Replace("Ù","U'");

			sb.Replace("Ú","U'");

			sb.Replace("ù","u'");

			sb.Replace("ú","u'");

			return sb.ToString();

		}
		
		private string level1(string text)
		{
			StringBuilder sb=new StringBuilder(text);

			// These patterns use the apostrophe form that Convert produces, so an unconverted
			// "più" is not matched.
			sb.Replace("piu'","+");

			sb.Replace("PIU'","+");

			sb.Replace("Piu'","+");

			sb.Replace("meno","-");

			sb.Replace("MENO","-");

			sb.Replace("Meno","-");

			sb.Replace("per","x");

			sb.Replace("PER","X");

			sb.Replace("Per","X");

			sb.Replace("uno","1");

			sb.Replace("UNO","1");

			sb.Replace("Uno","1");

			// The trailing space is part of the pattern and is consumed, so "un gatto" becomes
			// "1gatto"; "uno" was handled above.
			sb.Replace("una ","1");

			sb.Replace("UNA ","1");

			sb.Replace("Una ","1");

			sb.Replace("un ","1");

			sb.Replace("UN ","1");

			sb.Replace("Un ","1");

			sb.Replace("sei","6");

			sb.Replace("SEI","6");

			sb.Replace("Sei","6");

			// Each pass halves runs of spaces, so the loop repeats until none remain: four spaces
			// become two, then one.
			while(sb.ToString().IndexOf("  ")>=0)
				sb.Replace("  "," ");

			sb.Replace("....","..");

			sb.Replace("...","..");

			// Spaces after punctuation and on both sides of the symbols made above are removed,
			// gluing neighbours together.
			sb.Replace(", ",",");

			sb.Replace(". ",".");

			sb.Replace("; ",";");

			sb.Replace(": ",":");

			sb.Replace("! ","!");

			sb.Replace("? ","?");

			sb.Replace("+ ","+");

			sb.Replace(" +","+");

			sb.Replace("- ","-");

			sb.Replace(" -","-");

			sb.Replace("X ","X");

			sb.Replace(" X","X");

			sb.Replace("1 ","1");

			sb.Replace(" 1","1");

			sb.Replace("6 ","6");

			sb.Replace(" 6","6");

			return sb.ToString();
		}

		private string level2(string text)
		{
			StringBuilder sb=new StringBuilder(text);

			// "ch" goes first, so later patterns already see "k" in words such as "che", which
			// becomes "ke".
			sb.Replace("ch","k");

			sb.Replace("CH","K");

			sb.Replace("Ch","K");

			sb.Replace("comunque","cmq");

			sb.Replace("COMUNQUE","CMQ");

			sb.Replace("Comunque","Cmq");

			sb.Replace("non","nn");

			sb.Replace("NON","NN");

			sb.Replace("Non","Nn");

			sb.Replace("dove","dv");

			sb.Replace("DOVE","DV");

			sb.Replace("Dove","Dv");

			// Longer forms run before their stems "quest" and "quel": done the other way, "quello"
			// would become "qllo" rather than "ql".
			sb.Replace("questo","qst");

			sb.Replace("QUESTO","QST");

			sb.Replace("Questo","Qst");

			sb.Replace("questa","qst");

			sb.Replace("QUESTA","QST");

			sb.Replace("Questa","Qst");

			sb.Replace("quest","qst");

			sb.Replace("QUEST","QST");

			sb.Replace("Quest","Qst");

			sb.Replace("quello","ql");

			sb.Replace("QUELLO","QL");

			sb.Replace("Quello","Ql");

			sb.Replace("quella","ql");

			sb.Replace("QUELLA","QL");

			sb.Replace("Quella","Ql");

			sb.Replace("quel","ql");

			sb.Replace("QUEL","QL");

			sb.Replace("Quel","Ql");

			sb.Replace("quando","qnd");

			sb.Replace("QUANDO","QND");

			sb.Replace("Quando","Qnd");

			// Number words match inside other words too, e.g. "altre" becomes "al3".
			sb.Replace("due","2");

			sb.Replace("DUE","2");

			sb.Replace("Due","2");

			sb.Replace("tre","3");

			sb.Replace("TRE","3");

			sb.Replace("Tre","3");

			sb.Replace("quattro","4");

			sb.Replace("QUATTRO","4");

			sb.Replace("Quattro","4");

			sb.Replace("cinque","5");

			sb.Replace("CINQUE","5");

			sb.Replace("Cinque","5");

			sb.Replace("sette","7");

			sb.Replace("SETTE","7");

			sb.Replace("Sette","7");

			sb.Replace("otto","8");

			sb.Replace("OTTO","8");

			sb.Replace("Otto","8");

			sb.Replace("nove","9");

			sb.Replace("NOVE","9");

			sb.Replace("Nove","9");

			sb.Replace("zero","0");

			sb.Replace("ZERO","0");

			sb.Replace("Zero","0");

			return sb.ToString();
		}

		private string level3(string text)
		{
			StringBuilder sb=new StringBuilder(text);
			// Splitting on single spaces yields empty entries for repeated spaces; both length
			// checks below skip them.
			string[] words=sb.ToString().Split(' ');
			sb.Remove(0,sb.Length);
			foreach(string word in words)
			{
				// Each word gets a capital first letter and a lowercase rest, and words are joined
				// with no separator: "ciao a tutti" becomes "CiaoATutti".
				if(word.Length>1)
					sb.Append(Char.ToUpper(word[0])+word.Substring(1).ToLower());
				else if(word.Length==1)
					sb.Append(Char.ToUpper(word[0]));
			}
			return sb.ToString();
		}

		private string level4(string text)
		{
			StringBuilder sb=new StringBuilder(text);

			// After level3, letters are capital only at word starts, so only lowercase and
			// capitalised forms are listed. Each syllable that reads as an Italian letter name is
			// cut to its letter, e.g. "Dire" becomes "Dre".
			sb.Replace("bi","b");
			sb.Replace("Bi","B");
			sb.Replace("ci","c");
			sb.Replace("Ci","C");
			sb.Replace("di","d");
			sb.Replace("Di","D");
			sb.Replace("gi","g");
			sb.Replace("Gi","G");
			sb.Replace("pi","p");
			sb.Replace("Pi","P");
			sb.Replace("qu","q");
			sb.Replace("Qu","Q");
			sb.Replace("ti","t");
			sb.Replace("Ti","T");
			sb.Replace("vi","v");
			sb.Replace("Vi","V");

			sb.Replace("effe","f");
			sb.Replace("Effe","F");
			sb.Replace("acca","h");
			sb.Replace("Acca","H");
			sb.Replace("elle","l");
			sb.Replace("Elle","L");
			sb.Replace("emme","m");
			sb.Replace("Emme","M");
			sb.Replace("enne","n");
			sb.Replace("Enne","N");
			sb.Replace("erre","r");
			sb.Replace("Erre","R");
			sb.Replace("esse","s");
			sb.Replace("Esse","S");
			sb.Replace("zeta","z");
			sb.Replace("Zeta","Z");

			return sb.ToString();
		}
	}

}
