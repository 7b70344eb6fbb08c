/*
 * Writes values into one string, or reads them back from the front of it. The parameterless
 * constructor selects writing and the string constructor selects reading. Reading must call the
 * same Do methods in the same order, with the same string lengths.
 */
using System;

namespace Beetles
{
	public class ReadWrite2String
	{
		private string buffer;
		public string Buffer { get { return buffer; } }
		/// <summary>
		/// True only after the parameterless constructor; each Do method appends when true and
		/// consumes from the buffer when false.
		/// </summary>
		private bool Zapis;
		private string oddelovac=" ";
		
		public ReadWrite2String()
		{
			buffer="";
			Zapis=true;
		}

		public ReadWrite2String(string s)
		{
			buffer=s;
			Zapis=false;
		}
		
		public void Pridej(string s) {
			buffer+=s;
		}
		/// <summary>
		/// Throws when delkaProCteni exceeds the buffer's length.
		/// </summary>
		public string Uber(int delkaProCteni) {
			string result=buffer.Substring(0,delkaProCteni);
			buffer=buffer.Substring(delkaProCteni);
			return result;
		}
		public int DoInt(ref int x) {
			if (Zapis) {
				Pridej(x+oddelovac);
				return 0;
			} else {
				// Example: buffer "234---rest" with separator "---" gives index 3, so x becomes
				// 234 and buffer becomes "rest".
				int index=buffer.IndexOf(oddelovac);
				if (index==-1) index=buffer.Length;
				x=int.Parse(buffer.Substring(0,index));
				buffer=index<buffer.Length ? buffer.Substring(index+oddelovac.Length) : "";
				return x;
			}
		}
		public bool DoBool(ref bool x) {
			if (Zapis) {
				if (!x) Pridej('F'+oddelovac);
				else Pridej('T'+oddelovac);
				return false;
			} else {
				int index=buffer.IndexOf(oddelovac);
				if (index==-1) index=buffer.Length;
				// A token other than T or F leaves x unchanged but is still consumed.
				switch(buffer.Substring(0,index))
				{
					case "T":x=true;break;
					case "F":x=false;break;
				}
				buffer=index<buffer.Length ? buffer.Substring(index+oddelovac.Length) : "";
				return x;
			}
		}
		/// <summary>
		/// Strings are written without a separator, so reading needs their exact length.
		/// </summary>
		public string DoString(ref string s,int delkaProCteni) {
			if (Zapis) {
				Pridej(s);
				return "";
			} else {
				s=Uber(delkaProCteni);
				return s;
			}
		}
		public static void TEST()
		{
			// Writes "PrvniDruhy234---1234567---Konecještě jeden", then reads it back using
			// lengths of 5 and 11.
			ReadWrite2String q=new ReadWrite2String();
			q.oddelovac="---";
			string s="Prvni";
			string a="Druhy";
			int i=234,j=1234567;
			string z="Konec";
			q.DoString(ref s,0);
			q.DoString(ref a,0);
			q.DoInt(ref i);
			q.DoInt(ref j);
			q.DoString(ref z,0);
			q.Pridej("ještě jeden");
			string buffer=q.Buffer;
			s="";a="";i=0;j=0;z="";
			q=new ReadWrite2String(buffer);
			q.oddelovac="---";
			q.DoString(ref s,5);
			q.DoString(ref a,5);
			q.DoInt(ref i);
			q.DoInt(ref j);
			q.DoString(ref z,5);
			q.Uber(11);
		}
		static void Main(string[] args)
		{
			TEST();
		}
	}
}
