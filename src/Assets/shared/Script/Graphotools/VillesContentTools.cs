/*
 * Two offline conversion routines read fixed local files and write derived text files.
 * ConvertCommonSyllables keeps only the comma-separated rows whose first field has a matching .ogg
 * sound file, and writes them as trimmed "first,second" lines. KestoerotteluSanat collects short
 * words from a word-list XML and writes each ordered word pair that
 * FinnishWordDistractorGenerator.isDoubleLetterDistractor accepts, tab-separated.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using QuateVia.adaptation.dimension;

namespace Assets.shared.Script.Graphotools
{
    class VillesContentTools:MonoBehaviour
{

		public VillesContentTools ()
		{

		}
		
		
		public void ConvertCommonSyllables() {
			
			List<string> converted = new List<string> ();
			
			string[] lines = File.ReadAllLines ("C:\\temp\\KUMMI-nettimateriaali.csv");
			// Counts every line, including lines with fewer than two fields, so missing sounds are
			// logged only for the first 100 lines of the file.
			int ind = 0;
			foreach (string line in lines) {
				string[] items = line.Split (new char[]{ ',' });
				if (items.Length >= 2) {
					// The existence check uses the untrimmed first field, while the written line
					// trims both fields.
					FileInfo check = new FileInfo ("C:\\workspace\\grapho2\\res\\Ekapeli-Sujuvuus\\fi\\sound\\voice0\\" + items [0] + ".ogg");
					if (check.Exists) {
						converted.Add (items [0].Trim () + "," + items [1].Trim ());
					} else {
						if (ind < 100) {
							Debug.LogError ("No sound for " + items [0]);
						}
					}
				}
				ind++;
			}
			
			File.WriteAllLines ("C:\\graphounity\\eskari\\Assets\\GameSpecific\\Resources\\levels\\commonsyllables.txt", converted.ToArray ());
		}


		public void KestoerotteluSanat() {
			List<string> sanat = new List<string>();
			List<string> paarit = new List<string>();
			var kotusLista = File.ReadAllLines("C:\\Users\\devuser\\Downloads\\kotus-sanalista-v1\\kotus-sanalista_v1\\kotus-sanalista_v1.xml");
			foreach (var rivi in kotusLista)
			{
				if (rivi.StartsWith("<st><s>"))
				{
					// The word starts after the 7-character "<st><s>" prefix and ends at the next
					// '<'; for example "<st><s>talo</s>" gives "talo".
					var i = rivi.IndexOf("<", 7);
					var sana = rivi.Substring(7, i - 7);
					if (sana.Length < 7)
					{
						sanat.Add(sana);
					}

				}
			}

			// Both loops cover the whole list, so every ordered pair is tested, including a word
			// paired with itself; n words cost n*n checks.
			for (int i = 0; i < sanat.Count; i++)
			{
				var sana1 = sanat[i];
				for (int j = 0; j < sanat.Count; j++)
				{
					var sana2 = sanat[j];
					if (FinnishWordDistractorGenerator.isDoubleLetterDistractor(sana1, sana2))
						paarit.Add(sana1 + "\t" + sana2);
				}
			}
			File.WriteAllLines("C:\\temp\\kestoerottelu.txt", paarit.ToArray());
		}
}
}
