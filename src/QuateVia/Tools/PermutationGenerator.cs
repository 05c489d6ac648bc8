/*
 * Produces every ordering of a list of strings or of a string's characters. Generate sets the
 * length and permutations fields that Recursive reads and writes, so an instance serves one
 * Generate call at a time. Recursive works with pooled lists.
 */
using System.Collections.Generic;
using System;
using QuateVia.ValtaNix;

namespace QuateVia.Tools
{
	public class PermutationGenerator
	{
		private int length;
		private List<List<string>> permutations;

		public PermutationGenerator()
		{
		}
		
		/// <summary>
		/// Returns 1 for n &lt;= 0; the result fits in an int only up to n = 12.
		/// </summary>
		public static int Factorial (int n)
		{
			int result = 1;
			for (int i = 1; i <= n; i++) {
				result *= i;
			}
			
			return result;
		}

		public List<List<string>> Generate(List<string> list)
		{
			length = list.Count;
			permutations = new List<List<string>>(Factorial(list.Count));
			
			List<List<string>> p = Recursive(list);
			
			for (int i = 0; i < p.Count; i++)
			{
				permutations.Add(p[i]);
			}
			
			ListPool<List<string>>.Release(p);
			
			return permutations;
		}
					
		List<List<string>> Recursive(List<string> list)
		{
			List<List<string>> list2 = ListPool<List<string>>.Get();
			
			// A list of 0 or 1 items is its own single permutation, returned as the input list
			// itself.
			if (list.Count <= 1)				
			{
				list2.Add(list);
				return list2;
			}
			
			for (int i = 0; i < list.Count; i++)
			{
				//swap
				string s = list[0];
				list[0] = list[i];
				list[i] = s;
				    
				List<string> p = ListPool<string>.Get(list);
				p.RemoveAt(0);
				List<string> p2 = ListPool<string>.Get();
				p2.Add(list[0]);
				
				List<List<string>> recursive = Recursive(p);
				for (int j = 0; j < recursive.Count; j++)
				{
				
					List<string> f = new List<string>(p2.Count + recursive[j].Count);
                    f.AddRange(p2);
                    f.AddRange(recursive[j]);
					
					// Only the outermost call builds full-length lists, so those go straight into
					// permutations and its returned list stays empty. For example, [a,b,c] yields
					// abc, acb, bac, bca, cba, cab.
					if (f.Count == length)
                           permutations.Add(f);
                    else
                           list2.Add(f);
					
				}
				ListPool<List<string>>.Release(recursive);
				
									
				ListPool<string>.Release(p2);
				ListPool<string>.Release(p);
				// Swapping back restores the caller's list before the next i.
				s = list[0];
				list[0] = list[i];
				list[i] = s;				
				
			}
			
			return list2;
		}		
		
		/// <summary>
		/// Finds the permutations.
		/// </summary>
		/// <returns>
		/// The permutations.
		/// </returns>
		/// <param name='set'>
		/// Set.
		/// </param>
		public static List<string> FindPermutations(string set)
        {
            var outputList = new List<string>();

            if (set.Length == 1)
            {
                outputList.Add(set);
            }
            else
            {
                foreach (var c in set)
                {
                    // Only the first occurrence of c is removed, so repeated characters yield
                    // repeated outputs; an empty string returns an empty list.
                    var subSet = set.Remove(set.IndexOf(c), 1);
                    var endSets = FindPermutations(subSet);
                    foreach (string s in endSets)
                    {
                        outputList.Add(c + s);
                    }
                }
            }

            return outputList;			
		}				
	}
}
