namespace Zennelia.Events
{
    /// <summary>
    /// Event Handler
    /// </summary>
    public delegate void ProgressEvent(object sender, ProgressEventArgs e);
  
}
