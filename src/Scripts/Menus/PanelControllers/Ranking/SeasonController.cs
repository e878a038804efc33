/*
 * Shows the current season as a short month name and a year, worked out once at start from the
 * profile's season number.
 */
using System;
using System.Globalization;
using UnityEngine;

namespace Assets.Scripts.Menus.PanelControllers.Ranking {
  public class SeasonController : MonoBehaviour {
    public UILabel month;
    public UILabel year;

    public void Start() {
      var pd = PlayerProfile.Instance.data;
      var yearMonth = new DateTime(1, 1, 1);
      // Season 13 gives January of year 1, season 14 February of year 1, and season 25 January of
      // year 2.
      yearMonth = yearMonth.AddMonths(pd.season - 12 - 1); // first season is January
      year.text = yearMonth.Year.ToString();
      month.text = yearMonth.ToString(
        "MMM", CultureInfo.InvariantCulture);
    }
  }
}
