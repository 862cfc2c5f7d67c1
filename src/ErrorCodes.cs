namespace Orbit
{
    /// <summary>
    /// Contains all of the error codes for the application
    /// </summary>
    internal static class ErrorCodes
    {
        /// <summary>
        /// Fails to load the configuration file
        /// </summary>
        public const int CONFIG_LOAD_ERROR = 1;

        /// <summary>
        /// Fails to start the command or other initialization errors
        /// </summary>
        public const int INITIALIZATION_ERROR = 2;

        /// <summary>
        /// Fails to populate the publications
        /// </summary>
        public const int PUBLICATIONS_LOAD_ERROR = 3;

        /// <summary>
        /// Subclasses (ie. Initialization and InitializingSerivce) timeout if the publicaitons are not loaded
        /// in 20 seconds.
        /// </summary>
        public const int PUBLICATIONS_CONNECTION_TIMEOUT = 4;

        /// <summary>
        /// Fails to open a jpeg panorama because it cannot retrieve information about it from AMAP
        /// </summary>
        public const int OPEN_PANORAMA_NOINFO_ERROR = 5;

        /// <summary>
        /// Fails to verify if the Legend Entry exists or not
        /// </summary>
        public const int FOV_LEGEND_ENTRY_CHECK_ERROR = 6;

        /// <summary>
        /// Fails to compute the FOV  polylines 
        /// </summary>
        public const int FOV_EXTENT_ERROR = 7;

        /// <summary>
        /// Fails to create the style for the FOV object
        /// </summary>
        public const int FOV_STYLE_GENERATION_ERROR = 8;

        /// <summary>
        /// Fails to create the range polygon objects
        /// </summary>
        public const int FOV_FOVPOLYGON_GENERATION_ERROR = 9;

        /// <summary>
        /// Fails to refresh the extent of the photo positions
        /// </summary>
        public const int PHOTOPOSITIONS_EXTENT_ERROR = 10;

        /// <summary>
        /// Fails to create the photos positions objects styles
        /// </summary>
        public const int PHOTOPOSITIONS_STYLE_GENERATION_ERROR = 11;

        /// <summary>
        /// Fails to create the photos positions objects
        /// </summary>
        public const int PHOTOPOSITIONS_POSITIONS_GENERATION_ERROR = 12;

        /// <summary>
        /// Fails to open the pano associated with cleared layers because there are no more layers turned on
        /// </summary>
        public const int LAYER2PANO_NO_LAYERS_ERROR = 13;

        /// <summary>
        /// Fails to open the Help window because there is no Help URL defined in the config file.
        /// </summary>
        public const int HELP_NO_HELPURL_ERROR = 14;

        /// <summary>
        /// Fails to refresh the extend of the measurements
        /// </summary>
        public const int MEASUREMENTS_EXTENT_ERROR = 15;

        /// <summary>
        /// Fail to create measurement objects styles
        /// </summary>
        public const int MEASUREMENTS_STYLE_GENERATION_ERROR = 16;
 
        /// <summary>
        /// Fail to create measurement objects
        /// </summary>
        public const int MEASUREMENTS_POSITIONS_GENERATION_ERROR = 17;

        /// <summary>
        /// Fails to open the pano associated with cleared layers because there are no more layers turned on
        /// </summary>
        public const int MEASUREMENTS_NO_LAYERS_ERROR = 18;
    }
}
