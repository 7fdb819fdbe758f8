// Stand-in for MonoGame's EffectProcessor, whose compiler (mgfxc) needs Wine and Microsoft's
// d3dcompiler here. It reads the declarations of a .fx written in the subset FxReader knows, makes
// GLSL shaders from its functions (GlslWriter) and writes MonoGame's OpenGL effect format (MGFX
// version 10, profile 0) as the CompiledEffectContent that MonoGame's own writer puts into the .xnb
// and Effect reads back. Every declared parameter is kept, used or not, under its own name and type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.Xna.Framework.Content.Pipeline;
using Microsoft.Xna.Framework.Content.Pipeline.Graphics;
using Microsoft.Xna.Framework.Content.Pipeline.Processors;

namespace PipelineStubs
{
    [ContentProcessor(DisplayName = "Effect - GLSL stand-in")]
    public class EffectStandInProcessor : ContentProcessor<EffectContent, CompiledEffectContent>
    {
        /// <summary>
        /// Always emits the OpenGL form and offers no Defines or DebugMode options, unlike
        /// MonoGame's EffectProcessor, which picks the shader profile from context.TargetPlatform
        /// and passes its defines to the shader compiler.
        /// </summary>
        public override CompiledEffectContent Process(EffectContent input, ContentProcessorContext context)
        {
            try
            {
                return new CompiledEffectContent(MgfxWriter.Write(FxReader.Read(input.EffectCode)));
            }
            catch (FormatException e)
            {
                throw new InvalidContentException(e.Message, input.Identity, e);
            }
        }
    }

    /// <summary>
    /// Writes an FxEffect in the layout Effect.ReadEffect reads on OpenGL.
    /// </summary>
    public static class MgfxWriter
    {
        const int Signature = 0x5846474D;   // "MGFX"

        // EffectParameterClass and EffectParameterType values.
        const byte ClassScalar = 0, ClassVector = 1, ClassMatrix = 2, ClassObject = 3;
        const byte TypeBool = 1, TypeInt32 = 2, TypeSingle = 3, TypeTexture2D = 7;

        public static byte[] Write(FxEffect effect)
        {
            // Each numeric parameter gets whole vec4 registers: a matrix four, anything else one.
            Dictionary<FxParameter, int> registers = new Dictionary<FxParameter, int>();
            int registerCount = 0;
            foreach (FxParameter p in effect.Parameters)
            {
                if (p.Type == FxType.Texture)
                    continue;
                registers[p] = registerCount;
                registerCount += p.Type == FxType.Float4x4 ? 4 : 1;
            }

            // One shader per stage and entry function, in the order the passes name them.
            GlslWriter glsl = new GlslWriter(effect, registers);
            List<string> shaderKeys = new List<string>();
            MemoryStream shaders = new MemoryStream();
            BinaryWriter sw = new BinaryWriter(shaders);
            foreach (FxTechnique technique in effect.Techniques)
            {
                foreach (FxPass pass in technique.Passes)
                {
                    if (pass.VertexShader != null)
                        AddShader(effect, glsl, pass.VertexShader, true, registerCount > 0, shaderKeys, sw);
                    AddShader(effect, glsl, pass.PixelShader, false, registerCount > 0, shaderKeys, sw);
                }
            }

            MemoryStream body = new MemoryStream();
            BinaryWriter w = new BinaryWriter(body);
            // Constant buffers: 0 for the vertex stage, 1 for the pixel stage, both holding every
            // numeric parameter at the same offsets.
            w.Write(registerCount > 0 ? 2 : 0);
            for (int stage = 0; registerCount > 0 && stage < 2; stage++)
            {
                w.Write(GlslWriter.BufferName(stage == 0));
                w.Write((short)(registerCount * 16));
                w.Write(registers.Count);
                foreach (KeyValuePair<FxParameter, int> r in registers)
                {
                    w.Write(effect.Parameters.IndexOf(r.Key));
                    w.Write((ushort)(r.Value * 16));
                }
            }
            w.Write(shaderKeys.Count);
            w.Write(shaders.ToArray());

            w.Write(effect.Parameters.Count);
            foreach (FxParameter p in effect.Parameters)
                WriteParameter(w, p);

            w.Write(effect.Techniques.Count);
            foreach (FxTechnique technique in effect.Techniques)
            {
                w.Write(technique.Name);
                w.Write(0);
                w.Write(technique.Passes.Count);
                foreach (FxPass pass in technique.Passes)
                {
                    w.Write(pass.Name);
                    w.Write(0);
                    w.Write(pass.VertexShader == null ? -1 : shaderKeys.IndexOf("vs " + pass.VertexShader));
                    w.Write(shaderKeys.IndexOf("ps " + pass.PixelShader));
                    // No blend, depth-stencil or rasterizer state: the game sets its own.
                    w.Write(false);
                    w.Write(false);
                    w.Write(false);
                }
            }
            w.Write(Signature);
            byte[] data = body.ToArray();

            MemoryStream file = new MemoryStream();
            BinaryWriter fw = new BinaryWriter(file);
            fw.Write(Signature);
            fw.Write((byte)10);
            fw.Write((byte)0);
            // The device caches effects by this key, so it must differ between effects.
            fw.Write(Hash(data));
            fw.Write(data);
            return file.ToArray();
        }

        static void AddShader(FxEffect effect, GlslWriter glsl, string entry, bool vertex, bool hasBuffer, List<string> keys, BinaryWriter w)
        {
            string key = (vertex ? "vs " : "ps ") + entry;
            if (keys.Contains(key))
                return;
            keys.Add(key);

            List<GlslAttribute> attributes = new List<GlslAttribute>();
            byte[] code = Encoding.ASCII.GetBytes(glsl.Write(entry, vertex, attributes));
            w.Write(vertex);
            w.Write(code.Length);
            w.Write(code);

            // Samplers: pixel shaders only, texture and sampler slot = declaration order.
            int samplers = vertex ? 0 : effect.Samplers.Count;
            w.Write((byte)samplers);
            for (int i = 0; i < samplers; i++)
            {
                FxSampler s = effect.Samplers[i];
                int texture = effect.Parameters.FindIndex(p => p.Name == s.TextureName && p.Type == FxType.Texture);
                if (texture < 0)
                    throw new FormatException("Sampler '" + s.Name + "' names the undeclared texture '" + s.TextureName + "'.");
                w.Write((byte)0);
                w.Write((byte)i);
                w.Write((byte)i);
                w.Write(s.States.Count > 0);
                if (s.States.Count > 0)
                    WriteSamplerState(w, s);
                w.Write(s.Name);
                w.Write((byte)texture);
            }

            w.Write((byte)(hasBuffer ? 1 : 0));
            if (hasBuffer)
                w.Write((byte)(vertex ? 0 : 1));

            w.Write((byte)attributes.Count);
            for (int i = 0; i < attributes.Count; i++)
            {
                w.Write(attributes[i].Name);
                w.Write(attributes[i].Usage);
                w.Write(attributes[i].Index);
                w.Write((short)i);
            }
        }

        /// <summary>
        /// Only the AddressU/V/W and Min/Mag/MipFilter states are read from the sampler; border
        /// colour, MaxAnisotropy, MaxMipLevel and MipMapLevelOfDetailBias are written as fixed
        /// values, whereas MonoGame's effect compiler takes them from the sampler's state block.
        /// </summary>
        static void WriteSamplerState(BinaryWriter w, FxSampler s)
        {
            w.Write(AddressMode(s, "AddressU"));
            w.Write(AddressMode(s, "AddressV"));
            w.Write(AddressMode(s, "AddressW"));
            w.Write(new byte[4]);   // border colour
            bool minPoint = IsPoint(s, "MinFilter"), magPoint = IsPoint(s, "MagFilter"), mipPoint = IsPoint(s, "MipFilter");
            byte filter;
            if (minPoint && magPoint)
                filter = (byte)(mipPoint ? 1 : 4);    // Point, PointMipLinear
            else if (!minPoint && !magPoint)
                filter = (byte)(mipPoint ? 3 : 0);    // LinearMipPoint, Linear
            else if (minPoint)
                filter = (byte)(mipPoint ? 8 : 7);    // MinPointMagLinearMipPoint/-Linear
            else
                filter = (byte)(mipPoint ? 6 : 5);    // MinLinearMagPointMipPoint/-Linear
            w.Write(filter);
            w.Write(4);     // MaxAnisotropy
            w.Write(0);     // MaxMipLevel
            w.Write(0f);    // MipMapLevelOfDetailBias
        }

        static byte AddressMode(FxSampler s, string key)
        {
            string value;
            if (!s.States.TryGetValue(key, out value))
                return 0;
            string[] modes = { "Wrap", "Clamp", "Mirror", "Border" };
            int mode = Array.FindIndex(modes, m => m.Equals(value, StringComparison.OrdinalIgnoreCase));
            if (mode < 0)
                throw new FormatException("Unknown address mode '" + value + "' in sampler '" + s.Name + "'.");
            return (byte)mode;
        }

        static bool IsPoint(FxSampler s, string key)
        {
            string value;
            return s.States.TryGetValue(key, out value) && value.Equals("Point", StringComparison.OrdinalIgnoreCase);
        }

        static void WriteParameter(BinaryWriter w, FxParameter p)
        {
            byte parameterClass, type, rows, columns;
            switch (p.Type)
            {
                case FxType.Bool: parameterClass = ClassScalar; type = TypeBool; rows = 1; columns = 1; break;
                case FxType.Int: parameterClass = ClassScalar; type = TypeInt32; rows = 1; columns = 1; break;
                case FxType.Float: parameterClass = ClassScalar; type = TypeSingle; rows = 1; columns = 1; break;
                case FxType.Float2: parameterClass = ClassVector; type = TypeSingle; rows = 1; columns = 2; break;
                case FxType.Float3: parameterClass = ClassVector; type = TypeSingle; rows = 1; columns = 3; break;
                case FxType.Float4: parameterClass = ClassVector; type = TypeSingle; rows = 1; columns = 4; break;
                case FxType.Float4x4: parameterClass = ClassMatrix; type = TypeSingle; rows = 4; columns = 4; break;
                default: parameterClass = ClassObject; type = TypeTexture2D; rows = 0; columns = 0; break;
            }
            w.Write(parameterClass);
            w.Write(type);
            w.Write(p.Name);
            w.Write(p.Semantic);
            w.Write(0);         // annotations
            w.Write(rows);
            w.Write(columns);
            w.Write(0);         // array elements
            w.Write(0);         // struct members
            if (p.Type == FxType.Texture)
                return;
            // The initial value, stored as the reader keeps it (a matrix by columns).
            float[] value = new float[rows * columns];
            if (p.Value != null)
            {
                if (p.Value.Length != value.Length)
                    throw new FormatException("'" + p.Name + "' needs " + value.Length + " initial values.");
                for (int i = 0; i < value.Length; i++)
                    value[i] = rows == 4 ? p.Value[(i % 4) * 4 + i / 4] : p.Value[i];
            }
            foreach (float f in value)
                w.Write(f);
        }

        /// <summary>
        /// FNV-1a over the effect data.
        /// </summary>
        static int Hash(byte[] data)
        {
            uint hash = 2166136261;
            foreach (byte b in data)
                hash = (hash ^ b) * 16777619;
            return (int)hash;
        }
    }
}
