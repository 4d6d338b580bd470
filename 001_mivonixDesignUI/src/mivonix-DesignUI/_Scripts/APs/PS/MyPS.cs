/*
 * Defines controller button codes as single-bit flags, so several can be combined into one mask
 * with bitwise OR.
 */
using UnityEngine;
namespace PS
{
    enum ButtonType
    {
        BtnNone = 0x00,
        BtnTriangle = 0x01,
        BtnCircle = 0x02,
        BtnCross = 0x04,
        BtnSquare = 0x08,
        BtnL1 = 0x10,
        BtnR1 = 0x20,
        BtnL2 = 0x40,
        BtnR2 = 0x80,
        BtnSelect = 0x100,
        BtnStart = 0x200,
        BtnJ1 = 0x400,
        BtnJ2 = 0x800,
        BtnUp = 0x1000,
        BtnRight = 0x2000,
        BtnDown = 0x4000,
        BtnLeft = 0x8000,
        BtnAdd1 = 0x010000,
        BtnAdd2 = 0x020000,
        BtnAdd4 = 0x040000,
        BtnAdd8 = 0x080000,

        /// <summary>
        /// Covers only bits 0x0001 through 0x8000, Triangle to Left; the BtnAdd values lie above
        /// it.
        /// </summary>
        BtnAll = 0xffff,
    }
    
}
