/*
 * Builds the English language entry; one reducer instance serves as both its Reducer and its
 * Converter.
 */
using System;
using LanleTo.Core.Localization.Reducer;

namespace LanleTo.Core.Data
{
	public class English:Language
	{
		internal English()
		{
			LangCode="en";
			Name="English";
			LanleTo.Core.Localization.Reducer.English en=new LanleTo.Core.Localization.Reducer.English();
			Reducer=en;
			Converter=en;
		}
	}
}
