// Stand-in for the maker's BFF model (namespace ArApp.Bff.Model.Basic): DTOs read from the BFF's JSON, members as the app uses them.
using System;
using System.Collections.Generic;

namespace ArApp.Bff.Model.Basic
{
    public class RemoteAppActionContractData
    {
        public string ActionUrl { get; set; }
        public string ActionTitle { get; set; }
    }
}
