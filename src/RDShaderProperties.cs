using System;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// A data class for shader properties
/// <para>Just neatens up how I set properties rather than doing shader.SetFloat(ShaderProperties.OverlayColorProperty) all the time</para>
/// </summary>
[Serializable]
public class RDShaderProperties
{
    // Shader properties (as strings instead of IDs because all other vfx handlers seem to do it that way)
    public const string OverlayColorProperty = "_ColorOverlay";
    public const string AdditiveColorProperty = "_AdditiveColor";
    public const string GlowColorProperty = "_GlowColor";
    public const string GlowPowerProperty = "_GlowPower";
    public const string OutlineProperty = "_Outline";
    public const string OpacityProperty = "_Opacity";
    public const string FlashProperty = "_Flash";
    public const string BlendOpProperty = "_BlendOp";
    public const string BlendFirstProperty = "_BlendFirst";
    public const string BlendSecondProperty = "_BlendSecond";
    public const string OverlayTexturePower = "_OverlayTexturePower";
    public const string OverlayTexture = "_OverlayTexture";
    public const string NoiseTexturePower = "_NoiseTexturePower";
    public const string NoiseTexture = "_NoiseTexture";
    public const string PixelScaleProperty = "_PixelScale";
    public const string GreyscaleProperty = "_Greyscale";
    public const string HideOutlineProperty = "_HideOutline";
    public const string GlowTexProperty = "_GlowTex";
    public const string OutlineTexProperty = "_OutlineTex";
    public const string UVBoundsProperty = "_UVBounds";
    
    // Same as above but we store the IDs instead of calling PropertyToID every time
    public static int OverlayColorID;
    public static int AdditiveColorID;
    public static int GlowColorID;
    public static int GlowPowerID;
    public static int OutlineID;
    public static int OpacityID;
    public static int FlashID;
    public static int BlendOpID;
    public static int BlendFirstID;
    public static int BlendSecondID;
    public static int OverlayTexturePowerID;
    public static int OverlayTextureID;
    public static int NoiseTexturePowerID;
    public static int NoiseTextureID;
    public static int PixelScaleID;
    public static int GreyscaleID;
    public static int HideOutlineID;
    public static int GlowTexID;
    public static int OutlineTexID;
    public static int UVBoundsID;
    
    /// <summary>
    /// Convenient id for knowing when this shader was changed
    /// </summary>
    [NonSerialized] public int frameChanged = -1;

    [SerializeField] private int uid;
    [SerializeField] private Color _overlayColor;
    [SerializeField] private Color _additiveColor;
    [SerializeField] private Color _borderColor;
    [SerializeField] private float _glowPower;
    [SerializeField] private float _opacity; // 0 -> 1 range
    [SerializeField] private int _outline;
    [SerializeField] private float _black; // 0 -> 1 range. How much the overlay color is lerped to black. it's kinda like flash but better
    [SerializeField] private int _greyscale;
    [SerializeField] private float _overlayTexturePower;
    [SerializeField] private float _noiseTexturePower;
    [SerializeField] private Texture2D _overlayTexture;
    [SerializeField] private Texture2D _noiseTexture;
    
    [SerializeField] private BlendMode _blendFirst = BlendMode.One;
    [SerializeField] private BlendMode _blendSecond = BlendMode.OneMinusSrcAlpha;
    [SerializeField] private BlendOp _blendOp;
#if UNITY_EDITOR
#pragma warning disable
#endif
    public Color overlayColor
    {
        get => _overlayColor;
        set
        {
            _overlayColor = value;
            SetFrameChanged();
        }
    }
    public Color additiveColor
    {
        get => _additiveColor;
        set
        {
            _additiveColor = value;
            SetFrameChanged();
        }
    }
    
    public Color borderColor
    {
        get => _borderColor;
        set
        {
            _borderColor = value;
            SetFrameChanged();
        }
    }
    public float glowPower
    {
        get => _glowPower;
        set
        {
            _glowPower = value;
            SetFrameChanged();
        }
    }

    public float opacity
    {
        get => _opacity;
        set
        {
            _opacity = value;
            SetFrameChanged();
        }
    }

    public int outline
    {
        get => _outline;
        set
        {
            _outline = value;
            SetFrameChanged();
        }
    }
    
    public float black
    {
        get => _black;
        set
        {
            _black = value;
            SetFrameChanged();
        }
    }

    public int greyscale
    {
        get => _greyscale;
        set
        {
            _greyscale = value;
            SetFrameChanged();
        }
    }
    
    public BlendMode blendFirst
    {
        get => _blendFirst;
        set
        {
            _blendFirst = value;
            SetFrameChanged();
        }
    }

    public BlendMode blendSecond
    {
        get => _blendSecond;
        set
        {
            _blendSecond = value;
            SetFrameChanged();
        }
    }
    
    public BlendOp blendOp
    {
        get => _blendOp;
        set
        {
            _blendOp = value; 
            SetFrameChanged();
        }
    }
    
    /// <summary>
    /// How much the overlay texture affects the input texture
    /// </summary>
    public float overlayTexturePower
    {
        get => _overlayTexturePower;
        set
        {
            _overlayTexturePower = value; 
            SetFrameChanged();
        }
    }
    
    public Texture2D overlayTexture
    {
        get => _overlayTexture;
        set
        {
            _overlayTexture = value; 
            SetFrameChanged();
        }
    }

    /// <summary>
    /// How much the noise texture affects the output color
    /// </summary>
    public float noiseTexturePower
    {
        get => _noiseTexturePower;
        set
        {
            _noiseTexturePower = value; 
            SetFrameChanged();
        }
    }
    
    public Texture2D noiseTexture
    {
        get => _noiseTexture;
        set
        {
            _noiseTexture = value; 
            SetFrameChanged();
        }
    }
#if UNITY_EDITOR
#pragma warning restore
#endif

    public static void Setup()
    {
        OverlayColorID = Shader.PropertyToID(OverlayColorProperty);
        AdditiveColorID = Shader.PropertyToID(AdditiveColorProperty);
        GlowColorID = Shader.PropertyToID(GlowColorProperty);
        GlowPowerID = Shader.PropertyToID(GlowPowerProperty);
        OutlineID = Shader.PropertyToID(OutlineProperty);
        OpacityID = Shader.PropertyToID(OpacityProperty);
        FlashID = Shader.PropertyToID(FlashProperty);
        BlendOpID = Shader.PropertyToID(BlendOpProperty);
        BlendFirstID = Shader.PropertyToID(BlendFirstProperty);
        BlendSecondID = Shader.PropertyToID(BlendSecondProperty);
        OverlayTexturePowerID = Shader.PropertyToID(OverlayTexturePower);
        OverlayTextureID = Shader.PropertyToID(OverlayTexture);
        NoiseTexturePowerID = Shader.PropertyToID(NoiseTexturePower);
        NoiseTextureID = Shader.PropertyToID(NoiseTexture);
        PixelScaleID = Shader.PropertyToID(PixelScaleProperty);
        GreyscaleID = Shader.PropertyToID(GreyscaleProperty);
        HideOutlineID = Shader.PropertyToID(HideOutlineProperty);
        GlowTexID = Shader.PropertyToID(GlowTexProperty);
        OutlineTexID = Shader.PropertyToID(OutlineTexProperty);
        UVBoundsID = Shader.PropertyToID(UVBoundsProperty);
    }
    
    public RDShaderProperties()
    {
        this._glowPower = 1;
        this._opacity = 1;
        this._black = 0;
        this._blendOp = BlendOp.Add;
        this._blendFirst = BlendMode.One;
        this._blendSecond = BlendMode.OneMinusSrcAlpha;
        this._overlayTexturePower = 0;
        this._noiseTexturePower = 0;
        
        SetFrameChanged();
    }

    public RDShaderProperties(Color overlayColor, Color borderColor, float glowPower, bool borderType)
    {
        this._borderColor = borderColor;
        this._glowPower = glowPower;
        this._overlayColor = overlayColor;
        this._outline = borderType ? 1 : 0;
        this._opacity = 1;
        this._blendOp = BlendOp.Add;
        this._overlayTexturePower = 0;
        this._noiseTexturePower = 0;
    }
    
    public void SetPropertiesInRenderer(Renderer renderer)
    {
        Material mat = renderer.material;

        mat.SetColor(OverlayColorID, Color.Lerp(_overlayColor, Color.black, _black));
        mat.SetColor(GlowColorID, _borderColor);
        mat.SetColor(AdditiveColorID, _additiveColor);
        mat.SetFloat(GlowPowerID, _glowPower);
        mat.SetFloat(OpacityID, _opacity);
        mat.SetFloat(OutlineID, _outline);
        mat.SetFloat(BlendOpID, (int)_blendOp);
        mat.SetInt(BlendFirstID, (int)_blendFirst);
        mat.SetFloat(BlendSecondID, (int)_blendSecond);
        mat.SetFloat(OverlayTexturePowerID, _overlayTexturePower);
        mat.SetFloat(NoiseTexturePowerID, _noiseTexturePower);
        mat.SetFloat(GreyscaleID, _greyscale);
        mat.SetFloat(PixelScaleID, GC.RoomRenderTextureScale);
        
        // Don't override if it's null
        if (overlayTexture != null)
        {
            mat.SetTexture(OverlayTexture, _overlayTexture);
        }

        if (noiseTexture != null)
        {
            mat.SetTexture(NoiseTexture, _noiseTexture);
        }
    }

    /// <summary>
    /// Marks these properties as changed on the current frame
    /// </summary>
    private void SetFrameChanged()
    {
        frameChanged = RDTime.currentFrame;
    }

    /// <summary>
    /// Copies given shader properties
    /// Ignores the blend modes and the frame index
    /// </summary>
    public void CopyFrom(RDShaderProperties other)
    {
        _overlayColor = other.overlayColor;
        _additiveColor = other.additiveColor;
        _borderColor = other.borderColor;
        _glowPower = other.glowPower;
        _black = other.black;
        _greyscale = other.greyscale;
        _opacity = other.opacity;
        _outline = other.outline;
        _blendOp = other.blendOp;
        _overlayTexturePower = other.overlayTexturePower;
        _overlayTexture = other.overlayTexture;
        _noiseTexturePower = other.noiseTexturePower;
        _noiseTexture = other.noiseTexture;
        
        SetFrameChanged();
    }
    
    /// <summary>
    /// Useful for inspector viewing
    /// </summary>
    public override string ToString() => $"[RDShaderProperties ]";
}
