/*
 * Holds icon graphics as constant strings of inner SVG markup, grouped first by style (Filled,
 * Outlined) and then by icon set. Neither string includes an enclosing svg element. Both are
 * verbatim literals, so each doubled quote stands for one quote character in the markup.
 */
namespace Synevan.Bible.DataObjects.Static;

public static class Icons
{
  public static class Filled
  {
    public static class Synevan
    {
      /// <summary>
      /// Two paths: the first has fill none and no stroke, so it draws nothing; the second holds
      /// the visible shape.
      /// </summary>
      public const string Bible =
@"<path d=""M0 0h24v24H0z"" fill=""none""></path><path d=""m19.71,5.82v14.62H6.21c-1.07,0-1.93-.76-1.93-1.69s.86-1.69,1.93-1.69h12.21V3.57H5.57c-1.41,0-2.57,1.01-2.57,2.25v13.5c0,1.24,1.16,2.25,2.57,2.25h15.43V5.82h-1.29Zm-12.86,12.38h11.57v1.12H6.86v-1.12Z""/>";
    }
  }

  public static class Outlined
  {
    public static class Synevan
    {
      /// <summary>
      /// Embeds its own style classes: cls-1 is an unfilled thin black stroke, cls-2 is unfilled;
      /// each shape appears twice, once plain and once with cls-1.
      /// </summary>
      public const string Bible =
@"  <defs>
    <style>
      .cls-1 {
        stroke: #000;
        stroke-miterlimit: 10;
        stroke-width: .25px;
      }

      .cls-1, .cls-2 {
        fill: none;
      }
    </style>
  </defs>
  <g id=""Layer_1"" data-name=""Layer 1"" focusable=""false"">
    <path class=""cls-2"" d=""M0,0H24V24H0V0Z""/>
    <g>
      <path d=""M19.71,5.82v14.62H6.21c-1.07,0-1.930-.76-1.93-1.69s.86-1.69,1.93-1.69h12.21V3.57H5.57c-1.41,0-2.57,1.01-2.57,2.25v13.5c0,1.24,1.16,2.25,2.57,2.25h15.43V5.82h-1.29Zm-15.03,1.04c0-.94,.91-1.72,2.02-1.72h10.12V15.45H7.21c-.84,0-1.1,.04-1.86,.04-.43,0-.71-.09-.69-.62l.02-8Z""/>
      <path class=""cls-1"" d=""M19.71,5.82v14.62H6.21c-1.07,0-1.93-.76-1.93-1.69s.86-1.69,1.93-1.69h12.21V3.57H5.57c-1.41,0-2.57,1.01-2.57,2.25v13.5c0,1.24,1.16,2.25,2.57,2.25h15.43V5.82h-1.29Zm-15.03,1.04c0-.94,.91-1.72,2.02-1.72h10.12V15.45H7.21c-.84,0-1.1,.04-1.86,.04-.43,0-.71-.09-.69-.62l.02-8Z""/>
    </g>
    <g>
      <rect x=""6.86"" y=""18.2"" width=""11.57"" height=""1.12""/>
      <rect class=""cls-1"" x=""6.86"" y=""18.2"" width=""11.57"" height=""1.12""/>
    </g>
  </g>";
    }
  }
}
