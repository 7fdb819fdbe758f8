// Per-pixel diffuse lighting from a point light (level decorations). Placeholder for the game's
// own effect, built by the GLSL stand-in (stubs/Pipeline).

float4x4 World;
float4x4 ViewProj;
float4 lightPos;

texture diffuseTexture;

sampler DiffuseSampler = sampler_state
{
    Texture = <diffuseTexture>;
    AddressU = Wrap;
    AddressV = Wrap;
};

struct VSInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
    float2 TexCoord : TEXCOORD0;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 Normal : TEXCOORD1;
    float3 ToLight : TEXCOORD2;
};

VSOutput LitVS(VSInput vin)
{
    VSOutput vout;
    float4 worldPosition = mul(vin.Position, World);
    vout.Position = mul(worldPosition, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.Normal = mul(float4(vin.Normal, 0.0), World).xyz;
    vout.ToLight = lightPos.xyz - worldPosition.xyz;
    return vout;
}

// A third ambient, the rest from the light.
float4 LitPS(VSOutput pin) : COLOR0
{
    float4 texel = tex2D(DiffuseSampler, pin.TexCoord);
    float light = max(dot(normalize(pin.Normal), normalize(pin.ToLight)), 0.0);
    return float4(texel.rgb * (0.35 + 0.65 * light), texel.a);
}

technique Lit
{
    pass P0
    {
        VertexShader = compile vs_2_0 LitVS();
        PixelShader = compile ps_2_0 LitPS();
    }
}
