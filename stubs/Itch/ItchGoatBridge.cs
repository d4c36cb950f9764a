// Stand-in for the itch.io bridge (namespace ItchGoatBridge_CSharp): the editor imports it but calls nothing; there is no itch app here.
namespace ItchGoatBridge_CSharp
{
	static class StandIn { }
}
