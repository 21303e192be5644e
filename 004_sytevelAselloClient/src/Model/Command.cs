/*
 * Holds a command under its own property names and exposes them only through ICommandRequest:
 * DeviceId as GeraeteId, Key as Befehl, Args as Parameter.
 */
using sytevel.Asello.Client.Abstractions;


namespace sytevel.Asello.Client.Model
{
    public class Command : ICommandRequest
    {
        public string DeviceId { get; set; }
        public string Key { get; set; }
        public string Args { get; set; }

        string ICommandRequest.GeraeteId => DeviceId;
        string ICommandRequest.Befehl => Key;
        string ICommandRequest.Parameter => Args;
    }
}
