// Part of the stand-in for MonoGame's EffectProcessor (mgfxc cannot run here): reads the plain
// HLSL-like subset the game's .fx files are written in. Top level, it knows:
//   [uniform] bool|int|float|float2|float3|float4|float4x4 Name [: SEMANTIC] [= value];
//   texture|texture2D|Texture2D Name;
//   sampler|sampler2D Name = sampler_state { Texture = <TexName>; AddressU = Clamp; MinFilter = Point; ... };
//   struct Name { type Field : SEMANTIC; ... };
//   type Function(params) [: SEMANTIC] { body }    (bodies are kept as text, see GlslWriter)
//   technique Name { pass Name { VertexShader = compile vs_2_0 F(); PixelShader = compile ps_2_0 G(); } }
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PipelineStubs
{
    public enum FxType
    {
        Bool,
        Int,
        Float,
        Float2,
        Float3,
        Float4,
        Float4x4,
        Texture
    }

    public class FxParameter
    {
        public string Name;
        public FxType Type;
        public string Semantic = "";
        public float[] Value;
    }

    public class FxSampler
    {
        public string Name;
        public string TextureName;
        public Dictionary<string, string> States = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }

    public class FxVariable
    {
        public string Qualifier = "";
        public string Type;
        public string Name;
        public string Semantic = "";
    }

    public class FxStruct
    {
        public string Name;
        public List<FxVariable> Fields = new List<FxVariable>();
    }

    public class FxFunction
    {
        public string ReturnType;
        public string Name;
        public string Semantic = "";
        public List<FxVariable> Parameters = new List<FxVariable>();
        public string Body;
    }

    public class FxPass
    {
        public string Name;
        public string VertexShader;
        public string PixelShader;
    }

    public class FxTechnique
    {
        public string Name;
        public List<FxPass> Passes = new List<FxPass>();
    }

    /// <summary>
    /// Everything one .fx file declares, in source order.
    /// </summary>
    public class FxEffect
    {
        public List<FxParameter> Parameters = new List<FxParameter>();
        public List<FxSampler> Samplers = new List<FxSampler>();
        public List<FxStruct> Structs = new List<FxStruct>();
        public List<FxFunction> Functions = new List<FxFunction>();
        public List<FxTechnique> Techniques = new List<FxTechnique>();

        public FxStruct FindStruct(string name)
        {
            return Structs.Find(s => s.Name == name);
        }

        public FxFunction FindFunction(string name)
        {
            return Functions.Find(f => f.Name == name);
        }
    }

    public class FxReader
    {
        static readonly Dictionary<string, FxType> parameterTypes = new Dictionary<string, FxType>
        {
            { "bool", FxType.Bool }, { "int", FxType.Int }, { "float", FxType.Float }, { "float2", FxType.Float2 },
            { "float3", FxType.Float3 }, { "float4", FxType.Float4 }, { "float4x4", FxType.Float4x4 },
            { "texture", FxType.Texture }, { "texture2D", FxType.Texture }, { "Texture2D", FxType.Texture },
        };

        readonly string source;
        readonly List<string> tokens = new List<string>();
        readonly List<int> starts = new List<int>();
        int pos;

        FxReader(string text)
        {
            source = StripComments(text);
            Tokenize();
        }

        /// <summary>
        /// MonoGame's EffectProcessor preprocesses the source, handling #define, #include and #if.
        /// This reader has no preprocessor, so a line starting with '#' fails where a name is
        /// expected.
        /// </summary>
        public static FxEffect Read(string text)
        {
            FxReader reader = new FxReader(text);
            FxEffect effect = new FxEffect();
            while (!reader.AtEnd)
                reader.ReadTopLevel(effect);
            if (effect.Techniques.Count == 0)
                throw new FormatException("The effect declares no technique.");
            return effect;
        }

        bool AtEnd { get { return pos >= tokens.Count; } }

        /// <summary>
        /// Comments become spaces so that token positions still index the text the bodies are cut from.
        /// </summary>
        static string StripComments(string text)
        {
            StringBuilder sb = new StringBuilder(text);
            for (int i = 0; i < sb.Length - 1; i++)
            {
                if (sb[i] == '/' && sb[i + 1] == '/')
                {
                    while (i < sb.Length && sb[i] != '\n')
                        sb[i++] = ' ';
                }
                else if (sb[i] == '/' && sb[i + 1] == '*')
                {
                    int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
                    end = end < 0 ? sb.Length : end + 2;
                    for (; i < end; i++)
                        if (sb[i] != '\n')
                            sb[i] = ' ';
                }
            }
            return sb.ToString();
        }

        void Tokenize()
        {
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                int start = i;
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }
                if (char.IsLetter(c) || c == '_')
                {
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '_'))
                        i++;
                }
                else if (char.IsDigit(c) || (c == '.' && i + 1 < source.Length && char.IsDigit(source[i + 1])))
                {
                    while (i < source.Length && (char.IsLetterOrDigit(source[i]) || source[i] == '.'))
                        i++;
                }
                else
                {
                    i++;
                }
                tokens.Add(source.Substring(start, i - start));
                starts.Add(start);
            }
        }

        string Peek(int ahead = 0)
        {
            return pos + ahead < tokens.Count ? tokens[pos + ahead] : "";
        }

        string Next()
        {
            if (AtEnd)
                throw Error("Unexpected end of the effect.");
            return tokens[pos++];
        }

        void Expect(string token)
        {
            string got = Next();
            if (got != token)
            {
                pos--;
                throw Error("Expected '" + token + "' but found '" + got + "'.");
            }
        }

        bool Accept(string token)
        {
            if (Peek() != token)
                return false;
            pos++;
            return true;
        }

        string Identifier()
        {
            string name = Next();
            if (!(char.IsLetter(name[0]) || name[0] == '_'))
            {
                pos--;
                throw Error("Expected a name but found '" + name + "'.");
            }
            return name;
        }

        FormatException Error(string message)
        {
            int at = pos < starts.Count ? starts[pos] : source.Length;
            int line = 1;
            for (int i = 0; i < at; i++)
                if (source[i] == '\n')
                    line++;
            return new FormatException("Line " + line + ": " + message);
        }

        void ReadTopLevel(FxEffect effect)
        {
            string word = Peek();
            if (word == "struct")
                effect.Structs.Add(ReadStruct());
            else if (word == "technique")
                effect.Techniques.Add(ReadTechnique());
            else if (word == "sampler" || word == "sampler2D")
                effect.Samplers.Add(ReadSampler());
            else
                ReadDeclaration(effect);
        }

        FxStruct ReadStruct()
        {
            Expect("struct");
            FxStruct s = new FxStruct { Name = Identifier() };
            Expect("{");
            while (!Accept("}"))
            {
                FxVariable field = new FxVariable { Type = Identifier(), Name = Identifier() };
                if (Accept(":"))
                    field.Semantic = Identifier();
                Expect(";");
                s.Fields.Add(field);
            }
            Expect(";");
            return s;
        }

        FxTechnique ReadTechnique()
        {
            Expect("technique");
            FxTechnique technique = new FxTechnique { Name = Identifier() };
            Expect("{");
            while (!Accept("}"))
            {
                Expect("pass");
                FxPass pass = new FxPass { Name = Identifier() };
                Expect("{");
                while (!Accept("}"))
                {
                    string stage = Identifier();
                    Expect("=");
                    Expect("compile");
                    Identifier();
                    string entry = Identifier();
                    Expect("(");
                    Expect(")");
                    Expect(";");
                    if (stage == "VertexShader")
                        pass.VertexShader = entry;
                    else if (stage == "PixelShader")
                        pass.PixelShader = entry;
                    else
                        throw Error("Unknown pass state '" + stage + "'.");
                }
                if (pass.PixelShader == null)
                    throw Error("Pass '" + pass.Name + "' has no pixel shader.");
                technique.Passes.Add(pass);
            }
            if (technique.Passes.Count == 0)
                throw Error("Technique '" + technique.Name + "' has no pass.");
            return technique;
        }

        FxSampler ReadSampler()
        {
            Next();
            FxSampler sampler = new FxSampler { Name = Identifier() };
            Expect("=");
            Expect("sampler_state");
            Expect("{");
            while (!Accept("}"))
            {
                string key = Identifier();
                Expect("=");
                string value;
                if (Accept("<"))
                {
                    value = Identifier();
                    Expect(">");
                }
                else if (Accept("("))
                {
                    value = Identifier();
                    Expect(")");
                }
                else
                {
                    value = Identifier();
                }
                Expect(";");
                if (key.Equals("Texture", StringComparison.OrdinalIgnoreCase))
                    sampler.TextureName = value;
                else
                    sampler.States[key] = value;
            }
            Expect(";");
            if (sampler.TextureName == null)
                throw Error("Sampler '" + sampler.Name + "' names no texture.");
            return sampler;
        }

        /// <summary>
        /// A parameter or a function: both start with a type and a name.
        /// </summary>
        void ReadDeclaration(FxEffect effect)
        {
            Accept("uniform");
            string type = Identifier();
            string name = Identifier();
            if (Peek() == "(")
            {
                effect.Functions.Add(ReadFunction(type, name));
                return;
            }
            FxType fxType;
            if (!parameterTypes.TryGetValue(type, out fxType))
                throw Error("Unknown parameter type '" + type + "'.");
            FxParameter parameter = new FxParameter { Name = name, Type = fxType };
            if (Accept(":"))
                parameter.Semantic = Identifier();
            if (Accept("="))
                parameter.Value = ReadValue(fxType);
            // Array parameters such as float4 Colors[4] compile under MonoGame's effect compiler.
            // Here they fail at the '[' where a ';' is expected.
            Expect(";");
            effect.Parameters.Add(parameter);
        }

        float[] ReadValue(FxType type)
        {
            List<float> values = new List<float>();
            if (Accept("true") || Accept("false"))
            {
                values.Add(tokens[pos - 1] == "true" ? 1 : 0);
            }
            else if (Peek() == "{" || Peek(1) == "(")
            {
                if (!Accept("{"))
                {
                    Next();
                    Expect("(");
                }
                do
                {
                    values.Add(ReadNumber());
                }
                while (Accept(","));
                if (!Accept("}"))
                    Expect(")");
            }
            else
            {
                values.Add(ReadNumber());
            }
            return values.ToArray();
        }

        float ReadNumber()
        {
            bool negative = Accept("-");
            string text = Next().TrimEnd('f', 'F');
            float value;
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                pos--;
                throw Error("Expected a number but found '" + text + "'.");
            }
            return negative ? -value : value;
        }

        FxFunction ReadFunction(string returnType, string name)
        {
            FxFunction function = new FxFunction { ReturnType = returnType, Name = name };
            Expect("(");
            while (!Accept(")"))
            {
                FxVariable parameter = new FxVariable();
                if (Peek() == "in" || Peek() == "out" || Peek() == "inout")
                    parameter.Qualifier = Next();
                parameter.Type = Identifier();
                parameter.Name = Identifier();
                if (Accept(":"))
                    parameter.Semantic = Identifier();
                function.Parameters.Add(parameter);
                if (Peek() != ")")
                    Expect(",");
            }
            if (Accept(":"))
                function.Semantic = Identifier();
            if (Peek() != "{")
                throw Error("Expected the body of '" + name + "'.");
            int bodyStart = starts[pos];
            int depth = 0;
            do
            {
                string token = Next();
                if (token == "{")
                    depth++;
                else if (token == "}")
                    depth--;
            }
            while (depth > 0);
            function.Body = source.Substring(bodyStart, starts[pos - 1] + 1 - bodyStart);
            return function;
        }
    }
}
