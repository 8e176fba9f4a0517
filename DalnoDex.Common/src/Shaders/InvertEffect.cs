using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DalnoDex.Common.Shaders
{
    public class InvertEffect : ShaderEffect
    {
        /// <summary>
        /// Shared and loaded once from the assembly's pack resource.
        /// </summary>
        private static readonly PixelShader _shader = new() { UriSource = new Uri(@"pack://application:,,,/DalnoDex.Common;component/Shaders/InverseColor.ps") };
        public static readonly DependencyProperty InputProperty =
            ShaderEffect.RegisterPixelShaderSamplerProperty("Input", typeof(InvertEffect), 0);
        
        public InvertEffect()
        {
            PixelShader = _shader;
            // Pushes the initial sampler value, which WPF needs for a sampler-backed property.
            UpdateShaderValue(InputProperty);
        }

        public Brush Input
        {
            get => (Brush)GetValue(InputProperty);
            set => SetValue(InputProperty, value);
        }
    }
}
