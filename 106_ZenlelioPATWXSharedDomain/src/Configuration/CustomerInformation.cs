/*
 * Plain holder for customer contact details and an operator name; it has no logic, and every
 * property is a settable string.
 */
using Newtonsoft.Json;

namespace Zenlelio.PA.TWX.Shared.Domain.Configuration
{

    public class CustomerInformation
    {
        public string Customer { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        public string Description { get; set; }
        public string OperatorName { get; set; }
    }
}
