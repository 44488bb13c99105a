namespace Zennelia.Events
{
    /// <summary>
    /// Event Handler
    /// </summary>
    public delegate void UdpEvent(object sender, UdpEventArgs e);
}
