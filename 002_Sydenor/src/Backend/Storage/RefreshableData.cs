/*
 * Extends BaseData with a public LastRefreshed timestamp; nothing here sets or reads it.
 */
using System;
using System.Text.Json.Serialization;
using Newtonsoft.Json;
using Sydenor.PeldaRia.ThirdParty.SystemTextJson.Converters;

namespace Sydenor.Backend.Storage
{
    public class RefreshableData : BaseData
    {
        public DateTime LastRefreshed;
    }
}
