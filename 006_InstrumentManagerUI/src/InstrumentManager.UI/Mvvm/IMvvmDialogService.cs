using InstrumentManager.Contracts;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.IO;
using System.Threading.Tasks;

namespace InstrumentManager.UI.Mvvm
{
    public interface IMvvmDialogService : IDialogService
    {
        /// <summary>
        /// Отображает окно сообщения с указанными текстом сообщения и заголовка.
        /// </summary>
        /// <param name="message">Текст сообщения.</param>
        /// <param name="caption">Заголовок окна сообщения.</param>
        bool ShowMessage(string message, string caption = "");

        /// <summary>
        /// Показывает окно ввода текста с указанным заголовком и сообщением.
        /// </summary>
        /// <param name="title">Заголовок окна</param>
        /// <param name="message">Сообщение</param>
        /// <returns>Введенный пользователем текст. В случае отмены - null. </returns>
        string EnterTextDialog(string title = "", string message = "");

        /// <summary>
        /// Показывает пользовательский диалог с заданной моделью и кнопками отмены и подтверждения.
        /// </summary>
        /// <param name="model">Модель-представление пользовательского диалога.</param>
        /// <param name="height">Высота диалого.</param>
        /// <param name="width">Ширина диалога.</param>
        /// <param name="title">Заголовок окна диалога.</param>
        /// <param name="okText">Текст кнопки подтверждения.</param>
        /// <param name="cancelText">Текст кнопки отмены.</param>
        /// <returns>True, если нажата кнопка подтверждения, и false в ином случае.</returns>
        bool ShowCustomDialog(object model, double height = double.NaN, double width = double.NaN,
            string title = "", string okText = "Ok", string cancelText = "Cancel");

        /// <summary>
        /// Отображает окно сообщения с указанными текстом сообщения, заголовком и набором кнопок.
        /// </summary>
        /// <param name="title">Заголовок.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="dialogStyle">Стиль кнопок.</param>
        /// <param name="settings">Стиль окна.</param>
        Task<MessageDialogResult> ShowMessageAsync(string title, string message,
            MessageDialogStyle dialogStyle, MetroDialogSettings settings = null);

        /// <summary>
        /// Отображает индикатор прогресса с указанным текстом сообщения, заголовком и возможностью отмены.
        /// </summary>
        /// <param name="title">Заголовок.</param>
        /// <param name="message">Сообщение.</param>
        /// <param name="isCancellable">Прогресс можно отменить.</param>
        /// <param name="settings">Стиль окна.</param>
        Task<ProgressDialogController> ShowProgressAsync(string title, string message,
            bool isCancellable, MetroDialogSettings settings = null);

        /// <summary>
        /// Сохраняет поток в файл, позводяя пользователю выбирать имя файла и директорию.
        /// </summary>
        string SaveToFileStream(Action<Stream> saveAction, string fileName = null, string initialDirectory = null, string defaultExt = null);
        /// <summary>
        /// Создает поток к существующему файлу или, в случае его отсутствия, предлагает пользователю выбрать его.
        /// </summary>
        /// <param name="fileName">Имя файла по умолчанию.</param>
        /// <param name="initialDirectory">Папка по умолчанию.</param>
        /// <param name="defaultExt">Стандартное расширение файла.</param>
        Stream CreateFileStream(string fileName = null, string initialDirectory = null, string defaultExt = null);
        /// <summary>
        /// Позволяет пользователю выбрать имя для сохранения файла, отображая стандартное окно диалога.
        /// </summary>
        /// <param name="fileName">Имя файла по умолчанию.</param>
        /// <param name="initialDirectory">Папка по умолчанию.</param>
        /// <param name="defaultExt">Стандартное расширение файла.</param>
        /// <param name="checkFileExists">Предупреждать о перезаписи файла, если он существует.</param>
        /// <returns>Полный путь к выбранному файлу или null, если диалог был отменен.</returns>
        string ShowSaveToFileStreamDialog(string fileName = null, string initialDirectory = null, 
            string defaultExt = null, bool checkFileExists = false);

        /// <summary>
        /// Обрабатывает содержимое файла, предлагая пользователю выбрать файл с необходимым именем.
        /// </summary>
        /// <param name="loadAction">Действие с потоком в кодировке UTF-8 (для бинарных файлов используйте OpenFile).</param>
        /// <param name="createIfNotExists">Если истина, создает файл, если его не существует, и предлагает пользователю выбрать его.</param>
        /// <param name="fileName">Имя файла по умолчанию.</param>
        /// <param name="initialDirectory">Папка по умолчанию.</param>
        /// <param name="defaultExt">Стандартное расширение файла.</param>
        /// <returns>Полный путь к выбранному или созданному файлу. Если диалог был отменен, возвращает null.</returns>
        string LoadFromFileStream(Action<Stream, string> loadAction, bool createIfNotExists = true,
            string fileName = null, string initialDirectory = null, string defaultExt = null);
        /// <summary>
        /// Обрабатывает содержимое файла, предлагая пользователю выбрать файл с необходимым именем.
        /// </summary>
        /// <param name="loadAction">Действие с потоком в кодировке UTF-8 (для бинарных файлов используйте OpenFile).</param>
        /// <param name="createIfNotExists">Если истина, создает файл, если его не существует, и предлагает пользователю выбрать его.</param>
        /// <param name="fileName">Имя файла по умолчанию.</param>
        /// <param name="initialDirectory">Папка по умолчанию.</param>
        /// <param name="defaultExt">Стандартное расширение файла.</param>
        /// <returns>Полный путь к выбранному или созданному файлу. Если диалог был отменен, возвращает null.</returns>
        Task<string> LoadFromFileStreamAsync(Func<Stream, Task> loadAction, bool createIfNotExists = true,
            string fileName = null, string initialDirectory = null, string defaultExt = null);

        /// <summary>
        /// Открывает поток к файлу, создавая при необходимости его, предлагая пользователю выбрать имя файла и папку.
        /// </summary>
        /// <param name="createIfNotExists">Создавать файл, если его не существует.</param>
        /// <param name="fileName">Имя файла по умолчанию.</param>
        /// <param name="initialDirectory">Папка по умолчанию.</param>
        /// <param name="defaultExt">Стандартное расширение файла.</param>
        Stream OpenFile(bool createIfNotExists = true, string fileName = null,
            string initialDirectory = null, string defaultExt = null);

        /// <summary>
        /// Отображает пользовательский диалог с заданной моделью.
        /// </summary>
        /// <param name="viewModel">Модель.</param>
        /// <param name="title">Заголовок окна диалога.</param>
        Task ShowCustomDialogAsync(object viewModel, string title);
        /// <summary>
        /// Отображает пользовательский диалог с заданной моделью.
        /// </summary>
        /// <param name="model">Модель.</param>
        /// <param name="title">Заголовок окна диалога.</param>
        Task<object> ShowCustomDialogAsync(IMvvmCustomDialog model, string title);
    }
}
