/*
 * Shortens a name longer than maxLength, cutting at the last space inside the limit when that
 * space lies past index 2, otherwise keeping maxLength-3 characters plus "..."; null or empty
 * input yields null.
 */
using System;
using UnityEngine;

namespace Ixtefen
{
	public static class StringUtils 
	{
		public static string TrimPlayerName(string name, int maxLength = 10)
		{
			if (String.IsNullOrEmpty(name)) 
				return null;

			if(name.Length <= maxLength)
				return name;

			string nameCut = name.Substring(0, maxLength);
			int indexOfSpace = nameCut.LastIndexOf(" ");
			if(indexOfSpace > 2)
			{
				// Cut the name inside the last actual word.
				return nameCut.Substring(0, indexOfSpace);
			}
			
			return name.Substring(0, maxLength-3) + "...";
		}
	}
}
