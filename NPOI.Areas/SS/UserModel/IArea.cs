/*
 * Declares a rectangular block of cells, given by its top-left row and column and its width and
 * height, that can be filled from two-dimensional arrays indexed [row, column], styled, and read
 * back into such arrays.
 */
using System;

namespace NPOI.SS.UserModel
{
    /**
     * High level representation of a 2D reference
     */
    public interface IArea
    {
        int AreaWidth {
            get;
        }
        int AreaHeight  {
            get;
        }
        int StartRowNum {
            get;
        }

        int StartColNum {
            get;
        }

        void WriteDoubleArray(double[,] Double2DCells);
        void WriteDateArray(DateTime[,] Date2DCells, short DateFormat);
        void WriteStringArray(string[,] String2DCells);

        /// <summary>
        /// The border colour arguments come bottom, top, left, right, in a different order from the
        /// style arguments before them.
        /// </summary>
        void BorderArea(BorderStyle BorderTopStyle,
                        BorderStyle BorderBottomStyle,
                        BorderStyle BorderLeftStyle,
                        BorderStyle BorderRightStyle,  
                        byte BorderBottomColor,
                        byte BorderTopColor,
                        byte BorderLeftColor,
                        byte BorderRightcolor);

        void ColorArea(byte[] R, byte[] G, byte[] B);

        double[,] ReadDoubleArea(bool IncludeDates, bool ReturnFormulaResults);
        DateTime[,] ReadDateArea();
        string[,] ReadStringArea(bool ReturnFormulaResults);
        string[,] ReadAnything(string DateTimeFormat, string NumberFormat);
    }
}
