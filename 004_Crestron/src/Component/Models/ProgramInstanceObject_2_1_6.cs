/*
 * Program instance shape whose ProgramDetails uses the 2.1.6 details type.
 */
namespace Crestron.Component.Models
{
    public class ProgramInstanceObject_2_1_6 : ProgramInstanceObject_2_0_0
    {
        public ProgramDetails_2_1_6 ProgramDetails { get; set; }
    }
}
