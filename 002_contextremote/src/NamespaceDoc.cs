/*
 * Empty class, hidden from design-time browsing by Browsable(false).
 */
using System.ComponentModel;




namespace Agilent.Infiniium.AppFW.Remote
{
    [Browsable(false)]
    public class NamespaceDoc
    {

    }
}
