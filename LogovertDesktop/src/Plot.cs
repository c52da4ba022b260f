/*
 * The identifiers of one plot; FRS mobile lines set only the first two.
 */
namespace LogovertDesktop
{
    public class Plot
    {
        public string ID1 { get; set; }
        public string ID2 { get; set; }
        public string ID3 { get; set; }
    }
}
