using System.IO;

namespace Utils.Sorter
{
	/// <summary>
	/// Сигнатура: последовательность байтов, отмечающая начало или конец файла
	/// </summary>
	public class Signature
	{
		private byte[] bytes_;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="bytes">Байты сигнатуры (могут быть пустыми)</param>
		public Signature(byte[] bytes)
		{
			bytes_ = bytes;
		}

		/// <summary>
		/// Длина сигнатуры в байтах
		/// </summary>
		public int Length
		{
			get { return bytes_.Length; }
		}

		/// <summary>
		/// Ищет сигнатуру в потоке с текущей позиции; после совпадения поток стоит за ним
		/// </summary>
		/// <returns>Позиция начала совпадения или -1</returns>
		internal long Find(Stream stream, ISorterTaskManager taskManager)
		{
			int matched = 0;
			int b;
			while (!taskManager.CheckSkip() && (b = stream.ReadByte()) != -1)
			{
				if (b == bytes_[matched])
				{
					if (++matched == bytes_.Length)
						return stream.Position - matched;
				}
				else if (matched > 0)
				{
					// начинаем со второго байта неудавшегося совпадения
					stream.Position -= matched;
					matched = 0;
				}
			}
			return -1;
		}
	}
}
