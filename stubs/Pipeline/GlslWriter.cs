// Part of the stand-in for MonoGame's EffectProcessor (mgfxc cannot run here): turns one entry
// function of an FxEffect into the GLSL 1.10 that MonoGame's OpenGL Effect runs. The function
// bodies are written in the subset HLSL and GLSL share; a prelude of #defines maps the HLSL names
// (float4, mul, lerp, tex2D, saturate, frac), each numeric parameter becomes a #define into the
// stage's `uniform vec4 <stage>_uniforms_vec4[N]` constant buffer, each sampler a sampler2D uniform,
// and a generated main() fills the entry's inputs from attributes or varyings and writes its results.
// Varyings carry MonoGame's own names (vFrontColor, vTexCoordN), so a pixel-shader-only pass works
// after SpriteBatch's vertex shader.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace PipelineStubs
{
    public struct GlslAttribute
    {
        public string Name;
        public byte Usage;
        public byte Index;
    }

    public class GlslWriter
    {
        /// <summary>
        /// HLSL types and intrinsics with no #define here, such as float3x3 or half, compile under
        /// MonoGame's effect compiler. Here they pass into the GLSL unchanged and fail when it is
        /// compiled.
        /// </summary>
        const string Prelude =
            "#define float2 vec2\n" +
            "#define float3 vec3\n" +
            "#define float4 vec4\n" +
            "#define float4x4 mat4\n" +
            "#define lerp mix\n" +
            "#define frac fract\n" +
            "#define tex2D texture2D\n" +
            "#define saturate(x) clamp((x), 0.0, 1.0)\n" +
            "#define mul(a, b) ((a) * (b))\n";

        /// <summary>
        /// Vertex element usages in the order of MonoGame's VertexElementUsage.
        /// </summary>
        static readonly string[] usages =
        {
            "POSITION", "COLOR", "TEXCOORD", "NORMAL", "BINORMAL", "TANGENT", "BLENDINDICES", "BLENDWEIGHT", "DEPTH", "FOG", "PSIZE"
        };

        readonly FxEffect effect;
        readonly Dictionary<FxParameter, int> registers;

        public GlslWriter(FxEffect effect, Dictionary<FxParameter, int> registers)
        {
            this.effect = effect;
            this.registers = registers;
        }

        public static string BufferName(bool vertex)
        {
            return vertex ? "vs_uniforms_vec4" : "ps_uniforms_vec4";
        }

        /// <summary>
        /// GLSL of one entry function; for a vertex shader, attributes gets the inputs it reads.
        /// </summary>
        public string Write(string entryName, bool vertex, List<GlslAttribute> attributes)
        {
            FxFunction entry = effect.FindFunction(entryName);
            if (entry == null)
                throw new FormatException("The entry function '" + entryName + "' does not exist.");

            StringBuilder sb = new StringBuilder(Prelude);
            WriteUniforms(sb, vertex);
            foreach (FxStruct s in effect.Structs)
            {
                sb.Append("struct ").Append(s.Name).Append("\n{\n");
                foreach (FxVariable field in s.Fields)
                {
                    // A parameter is a #define, so a field of the same name would be replaced too.
                    if (effect.Parameters.Exists(p => p.Name == field.Name && p.Type != FxType.Texture))
                        throw new FormatException("The field " + s.Name + "." + field.Name + " has the name of a parameter.");
                    sb.Append("    ").Append(field.Type).Append(' ').Append(field.Name).Append(";\n");
                }
                sb.Append("};\n");
            }
            foreach (FxFunction function in UsedFunctions(entry))
            {
                sb.Append(function.ReturnType).Append(' ').Append(function.Name).Append('(');
                for (int i = 0; i < function.Parameters.Count; i++)
                {
                    FxVariable p = function.Parameters[i];
                    if (i > 0)
                        sb.Append(", ");
                    if (p.Qualifier != "")
                        sb.Append(p.Qualifier).Append(' ');
                    sb.Append(p.Type).Append(' ').Append(p.Name);
                }
                sb.Append(")\n").Append(function.Body).Append('\n');
            }

            StringBuilder main = new StringBuilder("void main()\n{\n");
            List<string> arguments = new List<string>();
            List<string> varyings = new List<string>();
            for (int i = 0; i < entry.Parameters.Count; i++)
            {
                FxVariable p = entry.Parameters[i];
                FxStruct s = effect.FindStruct(p.Type);
                if (s == null)
                {
                    arguments.Add(Input(p, vertex, attributes, varyings));
                    continue;
                }
                main.Append("    ").Append(s.Name).Append(" in").Append(i).Append(";\n");
                foreach (FxVariable field in s.Fields)
                    main.Append("    in").Append(i).Append('.').Append(field.Name).Append(" = ").Append(Input(field, vertex, attributes, varyings)).Append(";\n");
                arguments.Add("in" + i);
            }
            string call = entry.Name + "(" + string.Join(", ", arguments) + ")";

            FxStruct result = effect.FindStruct(entry.ReturnType);
            if (!vertex)
            {
                if (result != null || Semantic(entry.Semantic, out int _) != "COLOR")
                    throw new FormatException("The pixel shader '" + entry.Name + "' must return a float4 : COLOR0.");
                main.Append("    gl_FragColor = ").Append(call).Append(";\n");
            }
            else if (result == null)
            {
                if (Semantic(entry.Semantic, out int _) != "POSITION")
                    throw new FormatException("The vertex shader '" + entry.Name + "' must return a POSITION.");
                main.Append("    gl_Position = ").Append(call).Append(";\n");
            }
            else
            {
                main.Append("    ").Append(result.Name).Append(" result = ").Append(call).Append(";\n");
                foreach (FxVariable field in result.Fields)
                {
                    if (Semantic(field.Semantic, out int _) == "POSITION")
                        main.Append("    gl_Position = result.").Append(field.Name).Append(";\n");
                    else
                        main.Append("    ").Append(Varying(field.Semantic, varyings)).Append(" = ").Append(ToVec4("result." + field.Name, field.Type)).Append(";\n");
                }
            }
            if (vertex)
            {
                // MonoGame's fix-up: flips Y into render targets, moves D3D's 0..1 depth to GL's -1..1.
                main.Append("    gl_Position.y = gl_Position.y * posFixup.y;\n");
                main.Append("    gl_Position.xy += posFixup.zw * gl_Position.ww;\n");
                main.Append("    gl_Position.z = gl_Position.z * 2.0 - gl_Position.w;\n");
            }
            main.Append("}\n");

            StringBuilder declarations = new StringBuilder();
            if (vertex)
            {
                declarations.Append("uniform vec4 posFixup;\n");
                foreach (GlslAttribute a in attributes)
                    declarations.Append("attribute vec4 ").Append(a.Name).Append(";\n");
            }
            foreach (string v in varyings)
                declarations.Append("varying vec4 ").Append(v).Append(";\n");
            return sb.Append(declarations).Append(main).ToString();
        }

        void WriteUniforms(StringBuilder sb, bool vertex)
        {
            string buffer = BufferName(vertex);
            int size = 0;
            foreach (KeyValuePair<FxParameter, int> r in registers)
                size = Math.Max(size, r.Value + (r.Key.Type == FxType.Float4x4 ? 4 : 1));
            if (size > 0)
                sb.Append("uniform vec4 ").Append(buffer).Append('[').Append(size).Append("];\n");
            foreach (FxParameter p in effect.Parameters)
            {
                if (p.Type == FxType.Texture)
                    continue;
                string r = buffer + "[" + registers[p] + "]";
                string value;
                switch (p.Type)
                {
                    case FxType.Bool: value = "(" + r + ".x != 0.0)"; break;
                    case FxType.Int: value = "int(" + r + ".x)"; break;
                    case FxType.Float: value = r + ".x"; break;
                    case FxType.Float2: value = r + ".xy"; break;
                    case FxType.Float3: value = r + ".xyz"; break;
                    case FxType.Float4: value = r; break;
                    default:
                        int first = registers[p];
                        value = string.Format("mat4({0}[{1}], {0}[{2}], {0}[{3}], {0}[{4}])", buffer, first, first + 1, first + 2, first + 3);
                        break;
                }
                sb.Append("#define ").Append(p.Name).Append(' ').Append(value).Append('\n');
            }
            if (!vertex)
            {
                foreach (FxSampler s in effect.Samplers)
                    sb.Append("uniform sampler2D ").Append(s.Name).Append(";\n");
            }
        }

        /// <summary>
        /// The helper functions the entry calls, directly or not, in source order.
        /// </summary>
        List<FxFunction> UsedFunctions(FxFunction entry)
        {
            HashSet<FxFunction> used = new HashSet<FxFunction>();
            Stack<FxFunction> pending = new Stack<FxFunction>();
            pending.Push(entry);
            used.Add(entry);
            while (pending.Count > 0)
            {
                foreach (Match m in Regex.Matches(pending.Pop().Body, @"\b[A-Za-z_]\w*\b"))
                {
                    FxFunction f = effect.FindFunction(m.Value);
                    if (f != null && used.Add(f))
                        pending.Push(f);
                }
            }
            return effect.Functions.FindAll(f => used.Contains(f));
        }

        string Input(FxVariable v, bool vertex, List<GlslAttribute> attributes, List<string> varyings)
        {
            int index;
            string name = Semantic(v.Semantic, out index);
            if (!vertex)
            {
                // A pixel shader cannot read the vertex position: it gets zero.
                if (name == "POSITION")
                    return v.Type + "(0.0)";
                return Varying(v.Semantic, varyings) + Swizzle(v.Type);
            }
            int usage = Array.IndexOf(usages, name);
            if (usage < 0)
                throw new FormatException("'" + v.Name + "' has no vertex input semantic.");
            string attribute = "vs_" + name + index;
            if (!attributes.Exists(a => a.Name == attribute))
                attributes.Add(new GlslAttribute { Name = attribute, Usage = (byte)usage, Index = (byte)index });
            return attribute + Swizzle(v.Type);
        }

        static string Varying(string semantic, List<string> varyings)
        {
            int index;
            string name = Semantic(semantic, out index);
            string varying;
            if (name == "TEXCOORD")
                varying = "vTexCoord" + index;
            else if (name == "COLOR" && index < 2)
                varying = index == 0 ? "vFrontColor" : "vFrontSecondaryColor";
            else
                throw new FormatException("'" + semantic + "' cannot pass between shaders: use COLOR0, COLOR1 or TEXCOORDn.");
            if (!varyings.Contains(varying))
                varyings.Add(varying);
            return varying;
        }

        /// <summary>
        /// Splits "TEXCOORD3" into "TEXCOORD" and 3; SV_Position and SV_Target become POSITION and COLOR.
        /// </summary>
        public static string Semantic(string semantic, out int index)
        {
            string s = semantic.ToUpperInvariant();
            if (s.StartsWith("SV_", StringComparison.Ordinal))
                s = s.Substring(3).Replace("TARGET", "COLOR");
            int digits = s.Length;
            while (digits > 0 && char.IsDigit(s[digits - 1]))
                digits--;
            index = digits < s.Length ? int.Parse(s.Substring(digits)) : 0;
            return s.Substring(0, digits);
        }

        static string Swizzle(string type)
        {
            switch (type)
            {
                case "float": return ".x";
                case "float2": return ".xy";
                case "float3": return ".xyz";
                case "float4": return "";
                default: throw new FormatException("Inputs must be float, float2, float3 or float4, not " + type + ".");
            }
        }

        static string ToVec4(string value, string type)
        {
            switch (type)
            {
                case "float": return "vec4(" + value + ", 0.0, 0.0, 0.0)";
                case "float2": return "vec4(" + value + ", 0.0, 0.0)";
                case "float3": return "vec4(" + value + ", 0.0)";
                case "float4": return value;
                default: throw new FormatException("Outputs must be float, float2, float3 or float4, not " + type + ".");
            }
        }
    }
}
