using System;

namespace _fenlaVik
{
    /// <summary>
    /// Numeric values are fixed; code that stores or compares them as integers depends on these
    /// numbers.
    /// </summary>
    internal enum ImageFlavorTypes
    {
       LABEL = 0,
       OVERVIEW = 1,
       THUMBNAIL = 2,
       REGIONLOCALIZER = 3,
       LOCALIZER = 4,
       VOLUME = 5
    }

    public enum ImageOriginTypes
    {
        /// <summary>
        /// Image is the source scan.
        /// </summary>
        ORIGINAL = 0,
        /// <summary>
        /// Image is a processed or regenerated / adjusted / optimized output.
        /// </summary>
        DERIVED = 1
    }

    /// <summary>
    /// The numbers are the coded values of the illumination concepts and must not be renumbered.
    /// </summary>
    public enum MicroscopyIlluminationMethods
    {
        /// <summary>
        /// (T-10400) A transilluminated specimen is one that is placed between light source and viewer
        /// </summary>
        TransmissionIllumination = 111741,

        /// <summary>
        /// (C41258) A type of microscope imaging in which light used for optical 
        /// signal excitation and emission is guided along the same path through the objective lens and its optics.
        /// </summary>
        ReflectionIllumination = 111742,

        /// <summary>
        /// (C101183) A type of fluorescence microscopy illumination whereby an 
        /// inexpensive light source such as a xenon arc lamp or mercury lamp is used.
        /// </summary>
        EpifluorescenceIllumination = 111743,

        /// <summary>
        /// (T-12530) brightfield microscopy.
        /// </summary>
        BrightfieldIllumination = 111744,

        /// <summary>
        /// (T-73501) Dark field microscopy.
        /// </summary>
        DarkfieldIllumination = 111745,

        /// <summary>
        /// Oblique Illumination to produce high contrast for bright field microscopy
        /// </summary>
        ObliqueIllumination = 111746,

        /// <summary>
        /// Phase Contrast Illumination to produce high contrast microscopy images of unstained transparent specimens.
        /// </summary>
        PhaseContrastIllumination = 111747,

        /// <summary>
        /// Differential Interference Contrast Illumination to produce images of unstained transparent specimens whereby the image appears to given 
        /// the illusion of selective illumination on what is fundamentally a transillumination principle.
        /// </summary>
        DifferentialInterferenceContrast = 111748,

        /// <summary>
        /// Total Internal Reflection Illumination where  light incident on the coverslip glass-water or glass-air interface at angles equal to or 
        /// greater than the critical angle generates an evanescent wave that only illuminates a thin layer (usually 70-100 nm) of the specimen.
        /// </summary>
        TotalInternalReflectionFluorescence = 111749
    }

    /// <summary>
    /// using templates: SR2, SR12, SR3, SR118, SR7
    /// </summary>
    public enum OtherDCMs
    {
        /// <summary>
        /// (R-component)
        /// </summary>
        RGBRComponent = 110834,

        /// <summary>
        /// (G-component)
        /// </summary>
        RGBGComponent = 110835,

        /// <summary>
        /// (B-component)
        /// </summary>
        RGBBComponent = 110836,

        /// <summary>
        /// (Center)
        /// </summary>
        Center = 111010,

        /// <summary>
        /// (Impression description)
        /// </summary>
        ImpressionDescription = 111033,

        /// <summary>
        /// (Pathology)
        /// </summary>
        Pathology = 111042,

        /// <summary>
        /// (Marker placement)
        /// </summary>
        Markerplacement = 111123,

        /// <summary>
        /// (Optical filter type)
        /// </summary>
        Opticalfiltertype = 112712,

        /// <summary>
        /// (Top Z location of reconstructable volume)
        /// </summary>
        TopZLocationofReconstructableVolume = 113895,

        /// <summary>
        /// (Bottom Z location of reconstructable volume)
        /// </summary>
        BottomZLocationofReconstructableVolume = 113896,

        /// <summary>
        /// (Presence of property
        /// </summary>
        Presenceofproperty = 121052,

        /// <summary>
        /// (Procedure description)
        /// </summary>
        ProcedureDescription = 121065,

        /// <summary>
        /// (Path length)
        /// </summary>
        Pathlength = 121211,

        /// <summary>
        /// (Reference point)
        /// </summary>
        ReferencePoint = 122611,

        /// <summary>
        /// (Identifier)
        /// (FREETEXT)
        /// </summary>
        Identifier = 125010,

        /// <summary>
        /// (Imaging measurements)
        /// </summary>
        ImagingMeasurements = 126010,
    }

    /// <summary>
    /// using templates: SR2, SR12, SR3, SR118, SR7
    /// </summary>
    public enum OtherSNOMEDs
    {
        /// <summary>
        /// (Extension)
        /// </summary>
        Extension = 24154002,

        /// <summary>
        /// (Area)
        /// </summary>
        Area = 42798000,

        /// <summary>
        /// (Diameter)
        /// </summary>
        Diameter = 81827009,

        /// <summary>
        /// (Perimeter)
        /// </summary>
        Perimeter = 131191004,

        /// <summary>
        /// (Length)
        /// </summary>
        Length = 131193001,

        /// <summary>
        /// (Depth)
        /// </summary>
        Depth = 131197000,

        /// <summary>
        /// (Unknown)
        /// </summary>
        Unknown = 261665006,

        /// <summary>
        /// (Shape)
        /// </summary>
        Shape = 300842002,
    }

    /// <summary>
    /// Members have implicit values starting at 0 for Undefined, so reordering changes their
    /// numbers.
    /// </summary>
    public enum GraphicType
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,
        /// <summary>
        /// A single point or pixel.
        /// </summary>
        POINT,
        /// <summary>
        /// A series of ordered points, starting at the first described point, representing an open series of connected lines.
        /// </summary>
        POLYLINE,
        /// <summary>
        /// A closed connected series of lines starting and ending at the first described point. The last described point is implicitly assumed 
        /// to be connected to the first described point if the vendor did not explicitly do so. When filled, the regions filled extend to half 
        /// a pixel boundary outside of the points themselves.
        /// </summary>
        POLYGON,
        /// <summary>
        /// An ellipse is drawn within a defined rectangular frame. Note, therefore, that the rectangular drawing frame is expanded to half a pixel 
        /// boundary outside of the points themselves.
        /// </summary>
        ELLIPSE,
        /// <summary>
        /// A rectangle is drawn within a defined rectangular frame. Note, therefore, that the rectangular drawing frame is expanded to half a pixel 
        /// boundary outside of the points themselves.
        /// </summary>
        RECTANGLE,
        /// <summary>
        /// Defines two diagonal corners of a rectangle that forms a bounding box closed area in a full resolution image containing an image of the glass slide of size 47.5 x 47.5 mm or less.
        /// </summary>
        TMA
    }

    /// <summary>
    /// using templates: TID 1499
    /// </summary>
    public enum ContainerTypes
    {
        /// <summary>
        /// (434464009) Tissue cassette
        /// </summary>
        Tissuecassette = 434464009,
        /// <summary>
        /// (434708008) Tissue microarray cassette
        /// </summary>
        Tissuemicroarraycassette = 434708008,
        /// <summary>
        /// (434746001) Specimen vial
        /// </summary>
        Specimenvial = 434746001,
        /// <summary>
        /// (433466003) Microscope slide
        /// </summary>
        Microscopeslide = 433466003,
        /// <summary>
        /// (434711009) Specimen container
        /// </summary>
        Specimencontainer = 434711009,
        /// <summary>
        /// (434533009) Electron microscopy grid
        /// </summary>
        Electronmicroscopygrid = 434533009,
        /// <summary>
        /// (434822004) Specimen well
        /// </summary>
        Specimenwell = 434822004
    }

    /// <summary>
    /// Differs from GraphicType: includes MULTIPOINT and CIRCLE but no POLYGON, RECTANGLE or TMA,
    /// so values are not interchangeable between the two enums.
    /// </summary>
    internal enum GraphicTypes
    {
        /// <summary>
        /// Undefined.
        /// </summary>
        Undefined,
        /// <summary>
        /// A single point or pixel.
        /// </summary>
        POINT,
        /// <summary>
        /// A series of individual points or pixels.
        /// </summary>
        MULTIPOINT,
        /// <summary>
        /// A series of ordered points, starting at the first described point, representing an open series of connected lines.
        /// </summary>
        POLYLINE,
        /// <summary>
        /// A circle defined by its center and radius.
        /// </summary>
        CIRCLE,
        /// <summary>
        /// An ellipse defined by its center and its semi-major and semi-minor axes.
        /// </summary>
        ELLIPSE
    }

    internal enum RelationshipTypes
    {
        Undefined,
        CONTAINS,
        HASOBSCONTEXT,
        HASACQCONTEXT,
        HASCONCEPTMOD,
        HASPROPERTIES,
        INFERREDFROM,
        SELECTEDFROM
    }

    internal enum MeasurementUnits
    {
        Undefined,
        deg,
        one,
        mm,
        um,
        um2
    }

    /// <summary>
    /// Values are SNOMED concept codes, not colour values.
    /// </summary>
    public enum SNOMEDMicroscopyIlluminatorAndSensorColors
    {
        FullSpectrum = 414298005,
        Infrared = 414497003,
        Red = 371240000,
        Green = 371246006,
        Blue = 405738005,
        Ultraviolet = 415770004
    }

    public enum FocusMethods
    {
        AUTO,
        MANUAL
    }

    /// <summary>
    /// Flags can be combined, e.g. PixelColCoord | PixelRowCoord | ZCoord is 7; each member must
    /// stay a distinct power of two.
    /// </summary>
    [Flags]
    public enum ExplicitDimensions
    {
        None = 0,
        PixelColCoord = 1,
        PixelRowCoord = 2,
        ZCoord = 4,
        ZStack = 8,
        Hamamatsu = 16,
        OpticalpathChannel = 32,
        ZoomLevel = 64
    }

    public enum  AnnotationCoordinateTypes
    { 
        Empty,
        TwoD,
        ThreeD
    }

    internal enum ContinuitiesofContent
    {
        Undefined,
        SEPARATE,
        CONTINUOUS
    }

    public enum DerivedPixelTypes
    {
        NONE,
        RESAMPLED
    }

    public enum Errors
    {
        DatasetContentError,
        FileNameSettingsError,
        OpticalPathDataInconsistencyError,
        RedundantDataError,
        DimensionDataInconsistencyError,
        ImageOrientationSlideDataError
    }
}
