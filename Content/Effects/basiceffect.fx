// Unlit textured model with a precomputed WorldViewProj and desaturation (the sun and its rays).
// Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).

float4x4 WorldViewProj;
float Saturation = 1;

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
    float2 TexCoord : TEXCOORD0;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

VSOutput BasicVS(VSInput vin)
{
    VSOutput vout;
    vout.Position = mul(vin.Position, WorldViewProj);
    vout.TexCoord = vin.TexCoord;
    return vout;
}

float4 BasicPS(VSOutput pin) : COLOR0
{
    float4 colour = tex2D(DiffuseSampler, pin.TexCoord);
    float grey = dot(colour.rgb, float3(0.3, 0.59, 0.11));
    return float4(lerp(float3(grey, grey, grey), colour.rgb, Saturation), colour.a);
}

technique Basic
{
    pass P0
    {
        VertexShader = compile vs_2_0 BasicVS();
        PixelShader = compile ps_2_0 BasicPS();
    }
}
