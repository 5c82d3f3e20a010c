/*
 * Builds the Italian language entry, tagged "it-IT"; a single reducer instance fills both the
 * Reducer and Converter roles.
 */
using System;
using LanleTo.Core.Localization.Reducer;

namespace LanleTo.Core.Data
{
	public class Italian:Language
	{
		internal Italian()
		{
			LangCode="it-IT";
			Name="Italian";
			LanleTo.Core.Localization.Reducer.Italian it=new LanleTo.Core.Localization.Reducer.Italian();
			Reducer=it;
			Converter=it;
		}
	}
}
