// Per-pixel toon shading of single models (cars, heads, bullets, the podium dancers, and single
// draws of instanced types). Placeholder for the game's own effect, built by the GLSL stand-in
// (stubs/Pipeline): functions use only what HLSL and GLSL share.
// Techniques by index, as the collections' techniques[] pick them: 0 still, 1 pulse, 2 sway,
// 3 squash, 4 turn and bob. Each moves the model in model space (Z up), more towards its top
// (MaxHeight), by AniVector (sin of time); AniVector 0 leaves the model as it is.
// Keep these five in step with InstancedModelToonWithAnimation.fx, whose technique numbers the
// single draws reuse.

float4x4 World;
float4x4 ViewProj;
float4 LightPos;
float MaxHeight = 1;
float AniVector;
float Saturation = 1;
float4 MaskOutputColour = float4(1, 1, 1, 1);
bool IsMasked;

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

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
    float3 Normal : TEXCOORD1;
    float3 ToLight : TEXCOORD2;
    float Height : TEXCOORD3;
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

VSOutput Transform(VSInput vin, float mode)
{
    VSOutput vout;
    float4 worldPosition = mul(Animate(vin.Position, mode), World);
    vout.Position = mul(worldPosition, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.Normal = mul(float4(vin.Normal, 0.0), World).xyz;
    vout.ToLight = LightPos.xyz - worldPosition.xyz;
    vout.Height = saturate(vin.Position.z / MaxHeight);
    return vout;
}

VSOutput StillVS(VSInput vin)
{
    return Transform(vin, 0.0);
}

VSOutput PulseVS(VSInput vin)
{
    return Transform(vin, 1.0);
}

VSOutput SwayVS(VSInput vin)
{
    return Transform(vin, 2.0);
}

VSOutput SquashVS(VSInput vin)
{
    return Transform(vin, 3.0);
}

VSOutput TurnVS(VSInput vin)
{
    return Transform(vin, 4.0);
}

// Texture times the cel ramp looked up by the light angle, a little darker towards the bottom;
// masked models take the mask colour, all take its alpha; Saturation 0 gives grey.
float4 ToonPS(VSOutput pin) : COLOR0
{
    float4 texel = tex2D(DiffuseSampler, pin.TexCoord);
    float light = dot(normalize(pin.Normal), normalize(pin.ToLight));
    float3 colour = texel.rgb * tex2D(CelSampler, float2(light * 0.5 + 0.5, 0.5)).rgb * lerp(0.75, 1.0, pin.Height);
    if (IsMasked)
    {
        colour = colour * MaskOutputColour.rgb;
    }
    float grey = dot(colour, float3(0.3, 0.59, 0.11));
    colour = lerp(float3(grey, grey, grey), colour, Saturation);
    return float4(colour, texel.a * MaskOutputColour.a);
}

technique Still
{
    pass P0
    {
        VertexShader = compile vs_2_0 StillVS();
        PixelShader = compile ps_2_0 ToonPS();
    }
}

technique Pulse
{
    pass P0
    {
        VertexShader = compile vs_2_0 PulseVS();
        PixelShader = compile ps_2_0 ToonPS();
    }
}

technique Sway
{
    pass P0
    {
        VertexShader = compile vs_2_0 SwayVS();
        PixelShader = compile ps_2_0 ToonPS();
    }
}

technique Squash
{
    pass P0
    {
        VertexShader = compile vs_2_0 SquashVS();
        PixelShader = compile ps_2_0 ToonPS();
    }
}

technique Turn
{
    pass P0
    {
        VertexShader = compile vs_2_0 TurnVS();
        PixelShader = compile ps_2_0 ToonPS();
    }
}
