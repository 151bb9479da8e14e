/*
 * A country filter chip: Set gives the base button the country's translated name, generated flag
 * sprite and two-letter code and then records the country, and Style resizes the flag to 32 by 21.
 */
using UnityEngine;

namespace Sydenor.UI.Common.Search {
    public class CountryFilterButtonExtraCrossView : FilterButtonExtraCrossView {
        public MPCommon.Messages.CountryIso3166 Country { get; private set; }

        public void Set(MPCommon.Messages.CountryIso3166 country) {
            Set(country.Translate(), country.CreateSprite(), country.TwoLetterCode);
            Country = country;
        }

        protected override void Style() {
            base.Style();
            if (Image != null) {
                image.Size = new Vector2(32, 21);
            }
        }
    }
}
