// Unlit textured model placed by World and ViewProj (walls, oil splats, the racing line).
// Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).

float4x4 World;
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

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

VSOutput BasicVS(VSInput vin)
{
    VSOutput vout;
    vout.Position = mul(mul(vin.Position, World), ViewProj);
    vout.TexCoord = vin.TexCoord;
    return vout;
}

float4 BasicPS(VSOutput pin) : COLOR0
{
    return tex2D(DiffuseSampler, pin.TexCoord);
}

technique Basic
{
    pass P0
    {
        VertexShader = compile vs_2_0 BasicVS();
        PixelShader = compile ps_2_0 BasicPS();
    }
}
