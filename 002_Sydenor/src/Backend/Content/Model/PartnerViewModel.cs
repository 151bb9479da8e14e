/*
 * Copies the slug and logo URL from partner contract data into read-only properties, throwing
 * ArgumentNullException when the contract data is null.
 */
using System;
using ArApp.Bff.Model.Response;

namespace Sydenor.Backend.Content.Model
{
    public class PartnerViewModel
    {
        public string Slug { get; }

        public string LogoImageUrl { get; }

        public PartnerViewModel(PartnerContractData container)
        {
            if (container == null)
            {
                throw new ArgumentNullException($"{nameof(PartnerViewModel)} cannot be created because container is null.");
            }

            Slug = container.Slug;
            LogoImageUrl = container.LogoImageUrl;
        }
    }
}
