// Stands in for the outside UtilitiesLibrary, which no registry serves: only the members that
// this project calls. The encoding itself is done by the QRCoder package.
using System;

namespace UtilitiesLibrary.Barcodes
{
    public class QRCodeGenerator
    {
        public enum ECCLevel { M }

        public enum EciMode { Default }

        /// <summary>
        /// Modules of blank margin on each side of the matrix.
        /// </summary>
        public int QuietZone { get; set; }

        /// <summary>
        /// Returns the square module matrix, [row, column], true for dark. A version of -1 takes
        /// the smallest that fits.
        /// </summary>
        public bool[,] CreateQrCode(string data, ECCLevel eccLevel, bool fnc1, bool isMicroQrCode, EciMode eciMode, int version)
        {
            if (fnc1 || isMicroQrCode)
                throw new NotSupportedException("FNC1 and micro QR codes are not supported.");
            using (var generator = new QRCoder.QRCodeGenerator())
            using (var code = generator.CreateQrCode(data,
                (QRCoder.QRCodeGenerator.ECCLevel)Enum.Parse(typeof(QRCoder.QRCodeGenerator.ECCLevel), eccLevel.ToString()),
                eciMode: (QRCoder.QRCodeGenerator.EciMode)Enum.Parse(typeof(QRCoder.QRCodeGenerator.EciMode), eciMode.ToString()),
                requestedVersion: version))
            {
                // QRCoder's matrix carries a margin of 4 modules on each side.
                const int margin = 4;
                int modules = code.ModuleMatrix.Count - 2 * margin;
                int size = modules + 2 * QuietZone;
                var matrix = new bool[size, size];
                for (int row = 0; row < modules; row++)
                    for (int column = 0; column < modules; column++)
                        matrix[row + QuietZone, column + QuietZone] = code.ModuleMatrix[row + margin][column + margin];
                return matrix;
            }
        }
    }
}
