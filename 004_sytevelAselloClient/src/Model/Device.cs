/*
 * Exposes a device record through IGeraeteResponse, mapping its own property names onto the
 * interface members by explicit implementation.
 */
using sytevel.Asello.Client.Abstractions;
using sytevel.Common.Data.Abstractions;

using System;

namespace sytevel.Asello.Client.Model
{
    public class Device : IGeraeteResponse
    {
        public string ConnectionId { get; set; } = string.Empty;
        public string DeviceName { get; set; } = string.Empty;
        public string ClientName { get; set; } = string.Empty;
        public string SessionId { get; set; } = string.Empty;

        public string DeviceId { get; set; }
        public long DeviceNumber { get; set; }

        /// <summary>
        /// Appends the session when present: ClientName "Pos" with SessionId "7" gives "Pos#7",
        /// while a null or empty SessionId leaves "Pos".
        /// </summary>
        string IGeraeteResponse.ClientName =>
            !string.IsNullOrEmpty(this.SessionId)
            ? this.ClientName + "#" + this.SessionId
            : this.ClientName;

        string ISupportBezeichnung.Bezeichnung => this.DeviceName;
        string ISupportBezeichnung.Kennung => this.DeviceNumber.ToString();

        /// <summary>
        /// DeviceId must hold a Guid string; a null or malformed value throws when Id is read.
        /// </summary>
        Guid IEntity.Id => new Guid(this.DeviceId);
    }
}
