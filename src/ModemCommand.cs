/// <summary>
/// Names modem commands by fixed value; Nothing is zero, the default.
/// </summary>
internal enum ModemCommand
{
    Nothing = 0,
    Initialize = 1,
    Connect = 2,
    Disconnect = 3
}
