// Unlit textured hardware-instanced models (shadow blobs, booster glow and flame). Placeholder
// for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).
// Stream 1 is DrasaZo.VertexTypeInstancingData: world matrix rows in TEXCOORD1-4, colour in
// TEXCOORD5 (its alpha fades the glow), saturation in TEXCOORD6. One technique.

float4x4 ViewProj;

texture DiffuseTexture;

sampler DiffuseSampler = sampler_state
{
    Texture = <DiffuseTexture>;
    AddressU = Wrap;
    AddressV = Wrap;
};

struct VSInput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

struct InstanceInput
{
    float4 Row1 : TEXCOORD1;
    float4 Row2 : TEXCOORD2;
    float4 Row3 : TEXCOORD3;
    float4 Row4 : TEXCOORD4;
    float4 InstanceColour : TEXCOORD5;
    float InstanceSaturation : TEXCOORD6;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float Saturation : TEXCOORD1;
    float4 Colour : COLOR0;
};

VSOutput InstancedVS(VSInput vin, InstanceInput instance)
{
    VSOutput vout;
    float4 p = vin.Position;
    vout.Position = mul(p.x * instance.Row1 + p.y * instance.Row2 + p.z * instance.Row3 + p.w * instance.Row4, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.Saturation = instance.InstanceSaturation;
    vout.Colour = instance.InstanceColour;
    return vout;
}

float4 BasicPS(VSOutput pin) : COLOR0
{
    float4 colour = tex2D(DiffuseSampler, pin.TexCoord) * pin.Colour;
    float grey = dot(colour.rgb, float3(0.3, 0.59, 0.11));
    return float4(lerp(float3(grey, grey, grey), colour.rgb, pin.Saturation), colour.a);
}

technique Basic
{
    pass P0
    {
        VertexShader = compile vs_3_0 InstancedVS();
        PixelShader = compile ps_3_0 BasicPS();
    }
}
