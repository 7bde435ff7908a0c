/*
 * Declares an empty class deriving from ComponentBase, with no members of its own.
 */
using Microsoft.AspNetCore.Components;

namespace Synevan.Bible.App.UI.Components.Bible
{
    public class BibleVerse : ComponentBase
    {
    }
}
