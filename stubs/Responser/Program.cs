// Stand-in for the vOKO server, its configuration host and a timestamp server. SKELETON: to be filled.
namespace Responser
{
    public static class Program
    {
        public static int Main(string[] args) { return 0; }
    }
}
