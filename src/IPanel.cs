/*
 * Describes what the server knows about one access panel: configuration, network info, readers,
 * inputs, outputs, doors and links keyed by int. The Update methods refresh device state.
 */
using System;
using System.Collections.Generic;
using Brarenix.Musketeer.Shared.ACEntities;

namespace Brarenix.Musketeer.Server
{
    public interface IPanel
    {
        BasePanelInfo BaseInfo { get; }
        
        BaseNetworkInfo BaseNetInfo { get; }
        
        ReaderInfo[] Readers { get; }
        
        InOutInfo[] Inputs { get; }
        
        InOutInfo[] Outputs { get; }
        
        DoorInfo[] Doors { get; }
        
        Dictionary<int, LinksPanelInfo> GlobalLinks { get; }
        
        /// <summary>
        /// The only settable member, so callers can record event times.
        /// </summary>
        DateTime LastEvent { get; set; }
        
        bool CanPooling { get; }

        void UpdateDoors();
        
        void UpdateInputs();

        void UpdateReaders();
        
        void UpdateOutputs();
    }
}
