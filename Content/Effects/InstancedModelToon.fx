// Per-pixel toon shading of hardware-instanced models without animation (explosion puffs).
// Placeholder for the game's own effect, built by the GLSL stand-in (stubs/Pipeline).
// Stream 1 is DrasaZo.VertexTypeInstancingData: world matrix rows in TEXCOORD1-4, colour in
// TEXCOORD5, saturation in TEXCOORD6. One technique (at most five: see
// InstancedModelCollection.Reset). AniVector is set by the code but moves nothing here.

float4x4 ViewProj;
float4 LightPos;
float MaxHeight = 1;
float AniVector;

texture DiffuseTexture;
texture CelMap;

sampler DiffuseSampler = sampler_state
{
    Texture = <DiffuseTexture>;
    AddressU = Wrap;
    AddressV = Wrap;
};

sampler CelSampler = sampler_state
{
    Texture = <CelMap>;
    AddressU = Clamp;
    AddressV = Clamp;
};

struct VSInput
{
    float4 Position : POSITION0;
    float3 Normal : NORMAL0;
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
    float3 Normal : TEXCOORD1;
    float3 ToLight : TEXCOORD2;
    float Height : TEXCOORD3;
    float Saturation : TEXCOORD4;
    float4 Colour : COLOR0;
};

VSOutput InstancedVS(VSInput vin, InstanceInput instance)
{
    VSOutput vout;
    float4 p = vin.Position;
    float4 worldPosition = p.x * instance.Row1 + p.y * instance.Row2 + p.z * instance.Row3 + p.w * instance.Row4;
    vout.Position = mul(worldPosition, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.Normal = vin.Normal.x * instance.Row1.xyz + vin.Normal.y * instance.Row2.xyz + vin.Normal.z * instance.Row3.xyz;
    vout.ToLight = LightPos.xyz - worldPosition.xyz;
    vout.Height = saturate(p.z / MaxHeight);
    vout.Saturation = instance.InstanceSaturation;
    vout.Colour = instance.InstanceColour;
    return vout;
}

float4 ToonPS(VSOutput pin) : COLOR0
{
    float4 texel = tex2D(DiffuseSampler, pin.TexCoord);
    float light = dot(normalize(pin.Normal), normalize(pin.ToLight));
    float3 colour = texel.rgb * tex2D(CelSampler, float2(light * 0.5 + 0.5, 0.5)).rgb * lerp(0.75, 1.0, pin.Height) * pin.Colour.rgb;
    float grey = dot(colour, float3(0.3, 0.59, 0.11));
    colour = lerp(float3(grey, grey, grey), colour, pin.Saturation);
    return float4(colour, texel.a * pin.Colour.a);
}

technique Toon
{
    pass P0
    {
        VertexShader = compile vs_3_0 InstancedVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}
