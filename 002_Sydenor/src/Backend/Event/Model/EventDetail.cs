/*
 * Extends an event overview with detail-only data such as late start, creator, forced presets,
 * enter and watch flags, multiplayer limitation and description.
 */
using System;
using ArApp.Bff.Model.Response;
using MPCommon.Messages;
using Sydenor.Backend.Event.Api;
using Sydenor.Backend.Utils;

namespace Sydenor.Backend.Event.Model {
    public class EventDetail : EventOverview {
        public int LateStart { get; }
        public CreatedByContractData CreatedBy { get; }
        public int? ForcePresetMaleId { get; }
        public int? ForcePresetFemaleId { get; }
        public bool IsEnterable { get; }
        public bool IsWatchable { get; }
        public ConnectionLimitationStatus MultiplayerLimitation { get; }
        /// <summary>
        /// Description is the only property with a public setter; all the others are fixed once
        /// constructed.
        /// </summary>
        public string Description { get; set; }        
        public bool IsRegistrable { get; }
        
        public EventDetail(EventDetailContractData container) : base(container){
            LateStart = container.LateStart;
            CreatedBy = container.CreatedBy;
            ForcePresetMaleId = container.ForcePresetMaleId;
            ForcePresetFemaleId = container.ForcePresetFemaleId;
            IsEnterable = container.IsEnterable;
            IsWatchable = container.IsWatchable;
            // The contract's connection limitation value is converted into
            // ConnectionLimitationStatus.
            MultiplayerLimitation = container.ConnectionLimitationStatus.ToConnectionLimitation();
            Description = container.Description;
            IsRegistrable = container.IsRegistrable;
        }

        /// <summary>
        /// For example, 1 lap gives false and 3 laps give true.
        /// </summary>
        public bool IsMultiLap => Laps > 1;
        
        /// <summary>
        /// Id must be GUID text; Guid.Parse throws on any other format, and on null.
        /// </summary>
        public Guid EventSessionGuid => Guid.Parse(Id);
    }
}
