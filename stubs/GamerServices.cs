// Stand-in for XNA 4's Microsoft.Xna.Framework.GamerServices, which MonoGame does not have.
// The screens name this namespace in their using lines and use nothing from it, so it is empty.
namespace Microsoft.Xna.Framework.GamerServices
{
}
