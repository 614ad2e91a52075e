/*
 * Extends the 2.0.0 program details with a ProgramFileHash string.
 */
namespace Crestron.Component.Models
{
    public class ProgramDetails_2_1_6 : ProgramDetails_2_0_0
    {
        public string ProgramFileHash { get; set; }
    }
}
