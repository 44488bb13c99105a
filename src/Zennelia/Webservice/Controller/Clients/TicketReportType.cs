namespace Zennelia.Webservice.Controller.Clients {
    
    
    public enum TicketReportType {
        
        /// <summary>
        /// Hova is the only negative value, and ZenneliaSystemNext is the default.
        /// </summary>
        Hova = -1,
        
        ZenneliaSystemNext = 0,
        
        ZenneliaProgram = 1,
        
        ZenneliaProgramUnhandledException = 2,
    }
}
