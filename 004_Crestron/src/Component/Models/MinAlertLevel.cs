/*
 * Defines six alert levels numbered 0 to 5 in declared order, None through Critical and then
 * Inherit.
 */
using Microsoft.Azure.Documents;

namespace Crestron.Component.Models
{
    public enum MinAlertLevel
    {
        None,Notice,Warning,Error,Critical,Inherit
    }
}
