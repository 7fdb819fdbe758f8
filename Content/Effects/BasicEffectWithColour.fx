// Unlit textured model placed by World and ViewProj, tinted by Colour (BasicColourShader).
// Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).

float4x4 World;
float4x4 ViewProj;
float4 Colour = float4(1, 1, 1, 1);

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

float4 ColourPS(VSOutput pin) : COLOR0
{
    return tex2D(DiffuseSampler, pin.TexCoord) * Colour;
}

technique Tinted
{
    pass P0
    {
        VertexShader = compile vs_2_0 BasicVS();
        PixelShader = compile ps_2_0 ColourPS();
    }
}
