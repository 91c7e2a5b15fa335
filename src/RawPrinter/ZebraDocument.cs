using System;

namespace Dornebex.Noah.Lib.RawPrinter
{
    public class ZebraDocument : Document
    {

        public int CurrentX { get; set; }
        public int CurrentY { get; set; }


        #region ZPL Code Helpers 

        public void WriteSetup(string hexData)
        {
            // Strips whitespace first so setup hex may be laid out over several lines or spaced.
            var dataBytes = UtilitiesLibrary.Data.Cryptography.FromHex(
                hexData.Replace(" ", "")
                        .Replace("\r", "")
                        .Replace("\n", "")
                        .Replace("\t", "")
                );

            Buffer.Write(dataBytes, 0, dataBytes.Length);
        }

        public int ToDPI(double mm, int dpi)
        {
            // Truncates toward zero. Example: 10 mm at 203 dpi gives 10 / 25.4 * 203 = 79.9, so 79
            // dots.
            return (int)(mm / 25.4 * dpi);
        }

        public int ToDPI(double mm)
        {
            return ToDPI(mm: mm, dpi: 203);
        }

        public void StartPage()
        {
            WriteLine("^XA");
        }

        public void EndPage()
        {
            WriteLine("^XZ");
        }

        /// <summary>
        /// Writes a comment to the output stream.
        /// </summary>
        public void WriteComment(string text)
        {
            WriteLine();
            // The blank line only spaces the stream, and ^FX is ignored by the printer.
            WriteLine("^FX " + text);
        }

        public void WriteFieldOrigin(int x, int y, int alignment = 2)
        {
            // Recorded before the command is written, even when the origin is adjusted by a
            // caller.
            CurrentX = x; CurrentY = y;
            // 2 = justificación automática, se omite el parámetro
            if (alignment != 2)
            {
                WriteLine($"^FO{x},{y},{alignment}");
            }
            else
            {
                WriteLine($"^FO{x},{y}");
            }
        }

        #region Barcodes

        public void WriteBarcode128(string data, int x, int y, int width, int height, int maxModuleWidth, bool showLabel = true, bool labelAbove = false, bool checkDigit = true)
        {
            if (maxModuleWidth < 1)            
                maxModuleWidth = 1;
            
            int moduleWidth = maxModuleWidth;
            int calculatedWidth = 0;
            int startX = x;

            // Intentar ajustar el module width hacia abajo si el código excede el ancho permitido
            if (width > 0)
            {
                for (; moduleWidth > 1; moduleWidth--)
                {
                    calculatedWidth = CalculateBarcode128Width(data.Length, moduleWidth);
                    // Stops at the first module width whose estimate fits. When the loop runs down
                    // to 1 without a fit, the code is still written at width 1, so it can overflow
                    // the column.
                    if (calculatedWidth <= width) break;
                }
                // Recomputed after the loop so the result also holds when the loop never ran
                // (maxModuleWidth of 1). Example: 10 chars at module 2 gives ((10*11)+31)*2 = 282
                // dots.
                calculatedWidth = CalculateBarcode128Width(data.Length, moduleWidth);
                // Centrar horizontalmente
                startX += (width - calculatedWidth) / 2;
            }

            var pShowCmd = showLabel ? "Y" : "N";
            var pLabelPos = labelAbove ? "Y" : "N";
            var pCheckDigit = checkDigit ? "Y" : "N";

            WriteFieldOrigin(startX, y);
            Write($"^BY{moduleWidth},2,{height}"); // Module Width, ratio 2:1, height
            Write($"^BCN,{height},{pShowCmd},{pLabelPos},{pCheckDigit}"); // Config del código de barras                
            WriteLine($"^FD{data}^FS"); // Datos + End
        }


        public void WriteQRCode(string data, int x, int y, int width, int height)
        {
            var qrGenerator = new UtilitiesLibrary.Barcodes.QRCodeGenerator
            {
                QuietZone = 0
            };

            bool[,] qrMatrix = qrGenerator.CreateQrCode(data,
                eccLevel: UtilitiesLibrary.Barcodes.QRCodeGenerator.ECCLevel.M,
                fnc1: false, isMicroQrCode: false,
                eciMode: UtilitiesLibrary.Barcodes.QRCodeGenerator.EciMode.Default,
                version: -1
            );

            // La matriz es de shape NxN, donde N es el shape del QR
            int matrixWidth = qrMatrix.GetLength(0);
            int matrixHeight = qrMatrix.GetLength(1);

            if (matrixWidth != matrixHeight)
                throw new ArgumentException("La matriz del QR Code no es cuadrada.");

            int modules = matrixWidth;

            // Calcular el tamaño del módulo para que quepa en el ancho y alto especificados
            int sizeX = (int)Math.Truncate((double)width / modules);
            int sizeY = (int)Math.Truncate((double)height / modules);

            // Para mantener cuadrado el QR, usar el menor de los dos
            int moduleSize = Math.Min(sizeX, sizeY);

            // Si el resultado es menor que 1, forzar mínimo 1 (no recomendado muchas veces)
            if (moduleSize < 1)
                moduleSize = 1;

            // Algunas impresoras pueden no manejar tamaños mayores a cierto límite del módulo
            if (moduleSize > 10) moduleSize = 10; // límite recomendado ZPL para ^BQN

            int totalQrSize = moduleSize * modules;

            // Centrado dentro del área indicada
            int startX = x + (width - totalQrSize) / 2;
            int startY = y + (height - totalQrSize) / 2;

            // Posicionar el código QR
            WriteFieldOrigin(startX, startY);
            // Only the magnification is computed. The printer builds its own symbol with
            // correction M, the level the sizing matrix was made with.
            Write($"^BQN,2,{moduleSize},M,7");  // orientación normal, modelo 2, magnificación, corrección M, máscara 7

            // Escribir el contenido del QR
            WriteLine($"^FDMA,{data}^FS");
        }


        private static int CalculateBarcode128Width(int dataLength, int moduleWidth)
        {
            // Cálculo aproximado: cada carácter = 11 módulos, start+stop+checkDigit ≈ 30
            // Este valor depende del encoding Code 128 y checkDigit
            return ((dataLength * 11) + 31) * moduleWidth;
        }

        #endregion

        /// <summary>
        /// Calcula el ancho aproximado de un texto dado el ancho de fuente mono.
        /// </summary>
        private int GetTextWidth(string text, int fontWidth)
        {
            return text.Length * fontWidth;
        }

        public void WriteLabel(object data, int x, int y, int width = 0, int height = 0, string fontName = null, int fontHeight = 0, int fontWidth = 0, int alignment = 0, int maxLines = 0)
        {
            string text = data?.ToString() ?? string.Empty;
            int adjustedFontWidth = fontWidth;

            
            if (width > 0 && fontWidth > 0 && !string.IsNullOrEmpty(fontName))
            {                
                // Shrinks the width one dot at a time and never goes below 2, so very long text
                // can still exceed the column.
                while (adjustedFontWidth > 2 && GetTextWidth(text, adjustedFontWidth) > width)
                {
                    adjustedFontWidth--;
                }
                
                // Scales the height by the same ratio as the width. Example: height 30, width 20,
                // shrunk to 15 gives (int)(30.0 / 20 * 15) = 22.
                int calculatedHeight = (int)((double)fontHeight / fontWidth * adjustedFontWidth);
                WriteLine($"^CF{fontName},{calculatedHeight},{adjustedFontWidth}");
            }
            else
            {
                // Ajustar fuente si se pasa ancho pero NO ancho de fuente
                if (!string.IsNullOrEmpty(fontName) && (fontHeight > 0))
                {
                    if (fontWidth > 0)
                        WriteLine($"^CF{fontName},{fontHeight},{fontWidth}");
                    else
                        WriteLine($"^CF{fontName},{fontHeight}");
                }

                // Sin width no hay columna para ^FB. No hay justificación que valga
                if (alignment == 2 && width <= 0) alignment = 0;
            }

            // Calcular centrado vertical dentro de height
            int verticalOffset = 0;
            if (height > 0)
            {
                // Uses the requested fontHeight, not the shrunk height, and goes negative when the
                // font is taller than the box.
                verticalOffset = (height - fontHeight) / 2;
            }

            int currentX = x;
            if (alignment == 0)
            {
                // Left aligned
                WriteFieldOrigin(currentX, y + verticalOffset, 0);
            }
            else if (alignment == 1)
            {
                // Right aligned: 
                // Instead of calculating currentX by subtracting the text width,
                // Simply set the field origin at the right edge of the column
                currentX = x + width;

                // Use field origin with alignment right
                WriteFieldOrigin(currentX, y + verticalOffset, 1);
            }
            else if (alignment == 2)
            {
                // Center aligned
                // ZPL: center alignment requires specifying width for the field block ^FB
                string ML = maxLines.ToString(); if (maxLines == 0) ML = "";
                // ^FB does the horizontal centering inside width.
                WriteFieldOrigin(x, y + verticalOffset, 0);
                WriteLine($"^FB{width},{ML},0,C,0");
            }

            WriteLine($"^FD{text}^FS");
        }


        /// <summary>
        /// Dibuja una caja o rectángulo en la posición x,y con dimensiones y color dados.
        /// </summary>
        /// <param name="x">Posición horizontal en puntos</param>
        /// <param name="y">Posición vertical en puntos</param>
        /// <param name="width">Ancho en puntos</param>
        /// <param name="height">Alto en puntos</param>
        /// <param name="thickness">Grosor del borde en puntos</param>
        /// <param name="black">true para negro, false para blanco</param>
        /// <param name="rounding">Redondeo de esquinas (0=cuadrado)</param>
        public void WriteBox(int x, int y, int width, int height, int thickness = 1, bool black = true, int rounding = 0)
        {
            WriteFieldOrigin(x, y);
            // ^GB w,h,t,color,redondeo
            string color = black ? "B" : "W";
            WriteLine($"^GB{width},{height},{thickness},{color},{rounding}^FS");
        }

        #endregion
    }

}
