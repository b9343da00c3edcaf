/*
 * Names packed 32-bit colors, each held as a signed int with alpha in the top byte followed by
 * red, green and blue, as the Red, Green and Blue ramps show. Most entries form numbered ramps
 * from dark to bright, and translucent variants follow.
 */
namespace GameOfDeath {
    public enum PaletteDefault {
        /// <summary>
        /// Null is zero in alpha and in every channel, unlike Black, which is opaque.
        /// </summary>
        Null = 0x00000000,
        /// <summary>
        /// A literal with the top bit set exceeds int.MaxValue, so unchecked lets it wrap to a
        /// negative int; 0xff000000 becomes -16777216.
        /// </summary>
        Black = unchecked((int)0xff000000),
        /// <summary>
        /// Each eight-step ramp raises its channels by 0x20 per step, from 0x1f at step 1 to 0xff
        /// at step 8; Red3 is 0x1f + 2 * 0x20 = 0x5f.
        /// </summary>
        Red1 = unchecked((int)0xff1f0000),
        Red2 = unchecked((int)0xff3f0000),
        Red3 = unchecked((int)0xff5f0000),
        Red4 = unchecked((int)0xff7f0000),
        Red5 = unchecked((int)0xff9f0000),
        Red6 = unchecked((int)0xffbf0000),
        Red7 = unchecked((int)0xffdf0000),
        Red8 = unchecked((int)0xffff0000),
        Green1 = unchecked((int)0xff001f00),
        Green2 = unchecked((int)0xff003f00),
        Green3 = unchecked((int)0xff005f00),
        Green4 = unchecked((int)0xff007f00),
        Green5 = unchecked((int)0xff009f00),
        Green6 = unchecked((int)0xff00bf00),
        Green7 = unchecked((int)0xff00df00),
        Green8 = unchecked((int)0xff00ff00),
        Blue1 = unchecked((int)0xff00001f),
        Blue2 = unchecked((int)0xff00003f),
        Blue3 = unchecked((int)0xff00005f),
        Blue4 = unchecked((int)0xff00007f),
        Blue5 = unchecked((int)0xff00009f),
        Blue6 = unchecked((int)0xff0000bf),
        Blue7 = unchecked((int)0xff0000df),
        Blue8 = unchecked((int)0xff0000ff),
        /// <summary>
        /// Cyan sets the green and blue bytes, Yellow red and green, Purple red and blue, and Gray
        /// all three to the same level.
        /// </summary>
        Cyan1 = unchecked((int)0xff001f1f),
        Cyan2 = unchecked((int)0xff003f3f),
        Cyan3 = unchecked((int)0xff005f5f),
        Cyan4 = unchecked((int)0xff007f7f),
        Cyan5 = unchecked((int)0xff009f9f),
        Cyan6 = unchecked((int)0xff00bfbf),
        Cyan7 = unchecked((int)0xff00dfdf),
        Cyan8 = unchecked((int)0xff00ffff),
        Yellow1 = unchecked((int)0xff1f1f00),
        Yellow2 = unchecked((int)0xff3f3f00),
        Yellow3 = unchecked((int)0xff5f5f00),
        Yellow4 = unchecked((int)0xff7f7f00),
        Yellow5 = unchecked((int)0xff9f9f00),
        Yellow6 = unchecked((int)0xffbfbf00),
        Yellow7 = unchecked((int)0xffdfdf00),
        Yellow8 = unchecked((int)0xffffff00),
        Purple1 = unchecked((int)0xff1f001f),
        Purple2 = unchecked((int)0xff3f003f),
        Purple3 = unchecked((int)0xff5f005f),
        Purple4 = unchecked((int)0xff7f007f),
        Purple5 = unchecked((int)0xff9f009f),
        Purple6 = unchecked((int)0xffbf00bf),
        Purple7 = unchecked((int)0xffdf00df),
        Purple8 = unchecked((int)0xffff00ff),
        Gray1 = unchecked((int)0xff1f1f1f),
        Gray2 = unchecked((int)0xff3f3f3f),
        Gray3 = unchecked((int)0xff5f5f5f),
        Gray4 = unchecked((int)0xff7f7f7f),
        Gray5 = unchecked((int)0xff9f9f9f),
        Gray6 = unchecked((int)0xffbfbfbf),
        Gray7 = unchecked((int)0xffdfdfdf),
        /// <summary>
        /// Gray8 and White share 0xffffffff; the enum allows this, but converting that value back
        /// to a name may give either.
        /// </summary>
        Gray8 = unchecked((int)0xffffffff),
        White = unchecked((int)0xffffffff),
        /// <summary>
        /// DarkPurple has five steps and HotPixel eight, with uneven increments instead of the 0x20
        /// step above.
        /// </summary>
        DarkPurple1 = unchecked((int)0xff260008),
        DarkPurple2 = unchecked((int)0xff30000a),
        DarkPurple3 = unchecked((int)0xff3a000d),
        DarkPurple4 = unchecked((int)0xff42000e),
        DarkPurple5 = unchecked((int)0xff4b0010),
        HotPixel1 = unchecked((int)0xff7a0101),
        HotPixel2 = unchecked((int)0xff870101),
        HotPixel3 = unchecked((int)0xff960101),
        HotPixel4 = unchecked((int)0xffa50101),
        HotPixel5 = unchecked((int)0xffb40101),
        HotPixel6 = unchecked((int)0xffc40000),
        HotPixel7 = unchecked((int)0xffd40000),
        HotPixel8 = unchecked((int)0xfff80101),
        GrowPixel = unchecked((int)0xffc600ff),

        /// <summary>
        /// From here the top byte varies, giving translucent colors; 0x80 is about half of the
        /// opaque 0xff.
        /// </summary>
        RedAcid = unchecked((int)0x80fff600),
        RedAlpha88 = unchecked((int)0x80ff0000),
        RedAlpha44 = unchecked((int)0x40ff0000),
        WhiteAlphaCC = unchecked((int)0xCCffffff),
        WhiteAlphaAA = unchecked((int)0xAAffffff),
        WhiteAlpha88 = unchecked((int)0x80ffffff),
        WhiteAlpha66 = unchecked((int)0x60ffffff),
        WhiteAlpha44 = unchecked((int)0x40ffffff),
        WhiteAlpha22 = unchecked((int)0x20ffffff),
        WhiteAlpha11 = unchecked((int)0x10ffffff),
        WhiteAlpha08 = unchecked((int)0x08ffffff),
        WhiteAlpha04 = unchecked((int)0x04ffffff),
        Gray = unchecked((int)0xff888888),
        GrayAlpha88 = unchecked((int)0x88888888),
        GrayAlpha44 = unchecked((int)0x44888888),
        GrayAlpha22 = unchecked((int)0x22888888),
        GrayAlpha11 = unchecked((int)0x11888888),
        AcidLight = unchecked((int)0xb0ffff40),
        /// <summary>
        /// The top byte 0x0F leaves the sign bit clear, so this literal fits in an int without
        /// unchecked.
        /// </summary>
        AlmostInvisible = 0x0F888888
    }
}
