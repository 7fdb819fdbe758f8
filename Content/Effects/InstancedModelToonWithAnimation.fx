// Per-pixel toon shading of hardware-instanced models (enemies, collectibles, player items,
// player decorations, floor tiles). Placeholder for the game's own effect, built by the GLSL
// stand-in (stubs/Pipeline): functions use only what HLSL and GLSL share.
// Stream 0 is the model (position, normal, texture coordinate); stream 1, one element per
// instance, is DrasaZo.VertexTypeInstancingData: world matrix rows in TEXCOORD1-4, colour in
// TEXCOORD5, saturation in TEXCOORD6.
// Techniques by index, as the collections' techniques[] pick them: 0 still, 1 pulse, 2 sway,
// 3 squash, 4 turn and bob, the same five as PerPixelToon.fx. Exactly five: with a technique 6
// InstancedModelCollection.Reset would switch edit mode to it.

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

float4 Animate(float4 p, float mode)
{
    float h = saturate(p.z / MaxHeight);
    if (mode == 1.0)
    {
        p.xyz = p.xyz * (1.0 + 0.1 * AniVector * h);
    }
    else if (mode == 2.0)
    {
        p.xy = p.xy + float2(0.15, 0.05) * (AniVector * h * h * MaxHeight);
    }
    else if (mode == 3.0)
    {
        p.z = p.z * (1.0 + 0.1 * AniVector);
        p.xy = p.xy * (1.0 - 0.05 * AniVector);
    }
    else if (mode == 4.0)
    {
        float angle = AniVector * 3.14159;
        float c = cos(angle);
        float s = sin(angle);
        p.xy = float2(p.x * c - p.y * s, p.x * s + p.y * c);
        p.z = p.z + 0.1 * MaxHeight * AniVector;
    }
    return p;
}

// The instance's Transform applied to a row vector, as XNA's Vector4.Transform does.
VSOutput Transform(VSInput vin, InstanceInput instance, float mode)
{
    VSOutput vout;
    float4 p = Animate(vin.Position, mode);
    float4 worldPosition = p.x * instance.Row1 + p.y * instance.Row2 + p.z * instance.Row3 + p.w * instance.Row4;
    vout.Position = mul(worldPosition, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.Normal = vin.Normal.x * instance.Row1.xyz + vin.Normal.y * instance.Row2.xyz + vin.Normal.z * instance.Row3.xyz;
    vout.ToLight = LightPos.xyz - worldPosition.xyz;
    vout.Height = saturate(vin.Position.z / MaxHeight);
    vout.Saturation = instance.InstanceSaturation;
    vout.Colour = instance.InstanceColour;
    return vout;
}

VSOutput StillVS(VSInput vin, InstanceInput instance)
{
    return Transform(vin, instance, 0.0);
}

VSOutput PulseVS(VSInput vin, InstanceInput instance)
{
    return Transform(vin, instance, 1.0);
}

VSOutput SwayVS(VSInput vin, InstanceInput instance)
{
    return Transform(vin, instance, 2.0);
}

VSOutput SquashVS(VSInput vin, InstanceInput instance)
{
    return Transform(vin, instance, 3.0);
}

VSOutput TurnVS(VSInput vin, InstanceInput instance)
{
    return Transform(vin, instance, 4.0);
}

// Texture times the cel ramp looked up by the light angle, a little darker towards the bottom,
// times the instance colour; the instance saturation 0 gives grey.
float4 ToonPS(VSOutput pin) : COLOR0
{
    float4 texel = tex2D(DiffuseSampler, pin.TexCoord);
    float light = dot(normalize(pin.Normal), normalize(pin.ToLight));
    float3 colour = texel.rgb * tex2D(CelSampler, float2(light * 0.5 + 0.5, 0.5)).rgb * lerp(0.75, 1.0, pin.Height) * pin.Colour.rgb;
    float grey = dot(colour, float3(0.3, 0.59, 0.11));
    colour = lerp(float3(grey, grey, grey), colour, pin.Saturation);
    return float4(colour, texel.a * pin.Colour.a);
}

technique Still
{
    pass P0
    {
        VertexShader = compile vs_3_0 StillVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}

technique Pulse
{
    pass P0
    {
        VertexShader = compile vs_3_0 PulseVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}

technique Sway
{
    pass P0
    {
        VertexShader = compile vs_3_0 SwayVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}

technique Squash
{
    pass P0
    {
        VertexShader = compile vs_3_0 SquashVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}

technique Turn
{
    pass P0
    {
        VertexShader = compile vs_3_0 TurnVS();
        PixelShader = compile ps_3_0 ToonPS();
    }
}
