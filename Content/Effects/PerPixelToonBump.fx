// Toon-lit track surface with the skid marks (BackGrounds). Placeholder for the game's own effect,
// built by the GLSL stand-in (stubs/Pipeline).
// bumpTexture is the skid render target: world X 0..200 runs across it and world Y 0..200 up it,
// as BackGrounds.RenderSkids draws. Where a mark lies (its alpha) the surface takes the tiled
// skidTexture times the mark colour, and the mark's edges bend the normal, found one render-target
// texel (1 / screenWidth, 1 / screenHeight) to each side. frictionTexture is looked up by
// BackGrounds and declared here for it; this placeholder does not sample it.

float4x4 World;
float4x4 ViewProj;
float4 lightPos;
float MaxHeight = 1;
float AniVector;
float Saturation = 1;
float screenWidth = 1280;
float screenHeight = 720;

texture diffuseTexture;
texture bumpTexture;
texture skidTexture;
texture frictionTexture;

sampler DiffuseSampler = sampler_state
{
    Texture = <diffuseTexture>;
    AddressU = Wrap;
    AddressV = Wrap;
};

sampler BumpSampler = sampler_state
{
    Texture = <bumpTexture>;
    AddressU = Clamp;
    AddressV = Clamp;
};

sampler SkidSampler = sampler_state
{
    Texture = <skidTexture>;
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
    float2 MapCoord : TEXCOORD1;
    float3 Normal : TEXCOORD2;
    float3 ToLight : TEXCOORD3;
    float Height : TEXCOORD4;
};

VSOutput GroundVS(VSInput vin)
{
    VSOutput vout;
    float4 p = vin.Position;
    p.z = p.z * (1.0 + 0.1 * AniVector);
    float4 worldPosition = mul(p, World);
    vout.Position = mul(worldPosition, ViewProj);
    vout.TexCoord = vin.TexCoord;
    vout.MapCoord = float2(worldPosition.x / 200.0, 1.0 - worldPosition.y / 200.0);
    vout.Normal = mul(float4(vin.Normal, 0.0), World).xyz;
    vout.ToLight = lightPos.xyz - worldPosition.xyz;
    vout.Height = saturate(vin.Position.z / MaxHeight);
    return vout;
}

float4 GroundPS(VSOutput pin) : COLOR0
{
    float4 texel = tex2D(DiffuseSampler, pin.TexCoord);
    float4 mark = tex2D(BumpSampler, pin.MapCoord);
    float2 texelStep = float2(1.0 / screenWidth, 1.0 / screenHeight);
    float dx = tex2D(BumpSampler, pin.MapCoord + float2(texelStep.x, 0.0)).a - tex2D(BumpSampler, pin.MapCoord - float2(texelStep.x, 0.0)).a;
    float dy = tex2D(BumpSampler, pin.MapCoord - float2(0.0, texelStep.y)).a - tex2D(BumpSampler, pin.MapCoord + float2(0.0, texelStep.y)).a;
    float3 normal = normalize(normalize(pin.Normal) - float3(dx, dy, 0.0));
    float light = max(dot(normal, normalize(pin.ToLight)), 0.0);
    float3 colour = texel.rgb * (0.4 + 0.6 * light) * lerp(0.8, 1.0, pin.Height);
    float3 skid = colour * tex2D(SkidSampler, pin.MapCoord * 64.0).rgb * mark.rgb;
    colour = lerp(colour, skid, mark.a);
    float grey = dot(colour, float3(0.3, 0.59, 0.11));
    return float4(lerp(float3(grey, grey, grey), colour, Saturation), texel.a);
}

technique Ground
{
    pass P0
    {
        VertexShader = compile vs_2_0 GroundVS();
        PixelShader = compile ps_2_0 GroundPS();
    }
}
