/*
 * Contract for any object that can report its customer number.
 */
namespace Zennelia.Webservice.Controller.Clients {
    
    
    public interface IClient {
        
        int GetCustomerNumber();
    }
}
