namespace __Blazor.Synevan.Bible.App.UI.Components.Settings.ReadingSettings
{
    #line hidden
    #pragma warning disable 0219
    internal static class TypeInference
    {
        public static void CreateMudSelectItem_0<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, global::Microsoft.AspNetCore.Components.RenderFragment __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudSelectItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudSelectItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, "ChildContent", __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_1<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_2<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_3<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_4<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_5<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_6<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_7<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
        public static void CreateMudToggleItem_8<T>(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder, int seq, int __seq0, T __arg0, int __seq1, string __arg1)
        {
        __builder.OpenComponent<global::MudBlazor.MudToggleItem<T>>(seq);
        __builder.AddComponentParameter(__seq0, nameof(global::MudBlazor.MudToggleItem<T>.Value), __arg0);
        __builder.AddComponentParameter(__seq1, nameof(global::MudBlazor.MudToggleItem<T>.Text), __arg1);
        __builder.CloseComponent();
        }
    }
    #pragma warning restore 0219
}
#pragma warning restore 1591
