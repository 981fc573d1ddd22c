using System.Drawing.Imaging;
using System.IO;

namespace Utils.Sorter
{
	/// <summary>
	/// Загрузчик, находящий в потоке файлы по сигнатурам начала и конца
	/// </summary>
	public abstract class SimpleSignatureLoader
	{
		private ISorterTaskManager taskManager_;

		/// <summary>
		/// Сигнатура начала файла
		/// </summary>
		protected Signature startSignature;
		/// <summary>
		/// Сигнатура конца файла; если пуста, ищется только начало
		/// </summary>
		protected Signature endSignature;
		/// <summary>
		/// Формат изображения
		/// </summary>
		protected ImageFormat imageFormat;

		/// <summary>
		/// Конструктор
		/// </summary>
		/// <param name="taskManager">Менеджер задач, выполняющий запрос на работу с потоком</param>
		public SimpleSignatureLoader(ISorterTaskManager taskManager)
		{
			taskManager_ = taskManager;
		}

		/// <summary>
		/// Ищет начало файла с текущей позиции потока
		/// </summary>
		/// <returns>Смещение начала файла или -1</returns>
		protected virtual long FindBegin(Stream stream)
		{
			return startSignature.Find(stream, taskManager_);
		}

		/// <summary>
		/// Находит следующий файл в потоке с текущей позиции: от сигнатуры начала до конца сигнатуры конца
		/// (при пустой сигнатуре конца - до конца потока). Поиск прекращается, если менеджер задач
		/// требует пропустить работу. Поток остаётся за найденным файлом.
		/// </summary>
		/// <param name="offset">Смещение найденного файла в потоке</param>
		/// <returns>Байты найденного файла (длина файла - их число) или null</returns>
		public byte[] FindNext(Stream stream, out long offset)
		{
			offset = FindBegin(stream);
			if (offset == -1)
				return null;
			stream.Position = offset + startSignature.Length;
			long end = stream.Length;
			if (endSignature.Length > 0)
			{
				end = endSignature.Find(stream, taskManager_);
				if (end == -1)
					return null;
				end += endSignature.Length;
			}
			byte[] bytes = new byte[end - offset];
			stream.Position = offset;
			stream.Read(bytes, 0, bytes.Length);
			return bytes;
		}
	}
}
