namespace sytevel.Core.bl.XPO.TZalravia.DI.Enumerations
{
	using System;
	using sytevel.Common.Extensions;
	using sytevel.Core.bl.XPO.TZalravia.RS.Enumerations;

	public static class RegionKeyExtensions
	{
		/// <summary>
		/// Relies on ScopeKey and RegionKey sharing the same integer values for each member;
		/// renumbering either enum changes the result.
		/// </summary>
		public static ScopeKey GetScopeKey(this RegionKey regionKey)
		{
			// Hintergrund: Das SYREVAN unterscheidet im Tarifschlüssel zwischen Bundesland und Region.
			// AK kennt die Regionen nicht.
			return (ScopeKey)Enum.ToObject(typeof(ScopeKey), (int)regionKey);
		}
		public static ScopeKey GetStateLocation(this RegionKey regionKey)
		{
			// Any region not listed below counts as west, including unset values.
			ScopeKey retVal = ScopeKey.Bundeseinheitlich_West;
			switch (regionKey)
			{
				case RegionKey.Berlin_Ost:
				case RegionKey.Brandenburg:
				case RegionKey.Sachsen:
				case RegionKey.Sachsen_Anhalt:
				case RegionKey.Mecklenburg_Vorpommern:
				case RegionKey.Thueringen:
					retVal = ScopeKey.Bundeseinheitlich_Ost;
					break;
			}
			return retVal;
		}

		public static ScopeKey GetStateScope(this RegionKey regionKey)
		{
			// Starts from the one-to-one integer mapping; sub-regions of NRW, BW and Berlin are
			// then folded into their state scope.
			ScopeKey retVal = regionKey.GetScopeKey();
			if(regionKey == RegionKey.Nordrhein || regionKey == RegionKey.Westfalen_Lippe || regionKey == RegionKey.Lippe)
			{
				// Anders als in allen anderen Bundesländern, ist in NRW der Tarifschlüssel nicht bundeseinheitlich.
				// Daher muss bei der Abrechnung dieser Scope gesetzt werden.
				retVal = ScopeKey.Nordrhein_Westfalen;

			}

			if (regionKey == RegionKey.Stuttgart_und_Karlsruhe || regionKey == RegionKey.Freiburg_und_Thuebingen)
			{
				// Anders als in allen anderen Bundesländern, ist in BW der Tarifschlüssel nicht bundeseinheitlich.
				// Daher muss bei der Abrechnung dieser Scope gesetzt werden.
				retVal = ScopeKey.Baden_Wuerttemberg;

			}

			if (regionKey == RegionKey.Berlin_Ost || regionKey == RegionKey.Berlin_West)
			{
				// Anders als in allen anderen Bundesländern, ist in Berlin der Tarifschlüssel nicht bundeseinheitlich.
				// Daher muss bei der Abrechnung dieser Scope gesetzt werden.
				retVal = ScopeKey.Berlin;

			}


			return retVal;

		}
	}
}
