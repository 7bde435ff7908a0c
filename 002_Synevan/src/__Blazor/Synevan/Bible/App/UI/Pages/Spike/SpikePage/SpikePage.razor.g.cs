namespace __Blazor.Synevan.Bible.App.UI.Pages.Spike.SpikePage
{
    #line hidden
    #pragma warning disable 0219
    internal static class TypeInference
    {
        public static void CreateMudTextField_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, string __arg0, int __seq1, int __arg1, int __seq2, global::MudBlazor.Variant __arg2, int __seq3, T __arg3, int __seq4, global::Microsoft.AspNetCore.Components.EventCallback<T> __arg4)
        {
        __builder.OpenComponent<global::MudBlazor.MudTextField<T>>(seq);
        __builder.AddComponentParameter(__seq0, "Label", __arg0);
        __builder.AddComponentParameter(__seq1, "Lines", __arg1);
        __builder.AddComponentParameter(__seq2, "Variant", __arg2);
        __builder.AddComponentParameter(__seq3, nameof(global::MudBlazor.MudTextField<T>.Value), __arg3);
        __builder.AddComponentParameter(__seq4, "ValueChanged", __arg4);
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 0219
}
#pragma warning restore 1591
