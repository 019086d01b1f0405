// Part of the plain replacement for the HUDP library (outside code that no registry serves).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HUDP.Common.Packets;
using HUDP.Common.Packets.Storage;
using HUDP.Common.Packets.StorageData;
using HUDP.IO.Files.Store;
using Acknowledge = HUDP.Common.Packets.Common.Acknowledge;
using AcknowledgeResults = HUDP.Common.Packets.Common.AcknowledgeResults;
using ReadRequest = HUDP.Common.Packets.Storage.Read;
using UploadBlock = HUDP.Common.Packets.Storage.UploadUpdate;

namespace HUDP.Common.Clients.Devices.Common
{
    public enum ComponentStates
    {
        [Description("Не инициализирован")] NotInitialized,
        [Description("Инициализация")] Initializing,
        [Description("Готов")] Ready,
        [Description("Ошибка")] Error
    }

    /// <summary>
    /// A device's storage: its info, reads of its bytes and section metadata, downloads to .stor
    /// files, and its update slots.
    /// Every request is asked up to numberOfAttempts times (a timeout or a wrong answer fails an
    /// attempt); when they run out, continuePredicate() decides: true asks again as many times,
    /// false rethrows the last attempt's exception. Cancel() ends the running operation quietly.
    /// A Read answer that ends with an empty Data means the storage ends there.
    /// </summary>
    public class StorageComponent
    {
        public delegate void StateChangedEventHandler(object sender, ComponentStates state);
        public delegate void ProgressChangedEventHandler(object sender, double progress);

        private readonly Device _device;
        private volatile bool _cancelled;
        private ComponentStates _state;

        public event StateChangedEventHandler StateChanged;
        public event ProgressChangedEventHandler ProgressChanged;

        public Info StorageInfo { get; private set; }
        public string Id => StorageInfo?.Id;

        public ComponentStates State
        {
            get { return _state; }
            private set
            {
                if (_state == value)
                    return;
                _state = value;
                StateChanged?.Invoke(this, value);
            }
        }

        public StorageComponent(Device device)
        {
            _device = device;
        }

        /// <summary>
        /// Asks for the storage info on a task; State ends Ready or Error.
        /// </summary>
        public void InitializeAsync()
        {
            State = ComponentStates.Initializing;
            Task.Run(() =>
            {
                try
                {
                    if (UpdateStorageInfo())
                        return;
                }
                catch (Exception)
                {
                }
                State = ComponentStates.Error;
            });
        }

        /// <summary>
        /// Asks for the storage info once; false when the device does not answer with it.
        /// </summary>
        public bool UpdateStorageInfo()
        {
            try
            {
                SetInfo(Ask<Info>(new GetInfo()));
                return true;
            }
            catch (Exception ex) when (ex is TimeoutException || ex is InvalidDataException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stops the running download, read or upload.
        /// </summary>
        public void Cancel()
        {
            _cancelled = true;
        }

        /// <summary>
        /// The bytes from byteOffset, lazily, in chunks of at most Read.MaxLength.
        /// </summary>
        public IEnumerable<byte[]> Read(uint byteOffset, uint length, int numberOfAttempts, Func<bool> continuePredicate)
        {
            _cancelled = false;
            return ReadChunks(byteOffset, length, numberOfAttempts, continuePredicate);
        }

        /// <summary>
        /// Every section's metadata in index order (none when cancelled).
        /// </summary>
        public IEnumerable<SectionMetadata> ReadAllMetadata(int numberOfAttempts, Func<bool> continuePredicate)
        {
            _cancelled = false;
            return ReadMetadata(numberOfAttempts, continuePredicate) ?? new List<SectionMetadata>();
        }

        /// <summary>
        /// Writes the sections of the given indices, in that order, into a .stor file. The file
        /// keeps the sections read before a cancel or an error.
        /// </summary>
        public void ReadToFile(List<int> indices, int numberOfAttempts, Func<bool> continuePredicate, string fileName)
        {
            _cancelled = false;
            ProgressChanged?.Invoke(this, 0);
            var metadata = ReadMetadata(numberOfAttempts, continuePredicate);
            if (metadata == null)
                return;
            var sectionSize = StorageInfo.SectionSize;
            using (var file = new StorFileWriter(fileName, _device.DeviceType, _device.SerialNumber, _device.Address, sectionSize))
            {
                for (var i = 0; i < indices.Count && !_cancelled; i++)
                {
                    var section = metadata.FirstOrDefault(m => m.Index == indices[i])
                                  ?? throw new ArgumentOutOfRangeException(nameof(indices), $"Нет секции {indices[i]}.");
                    var bytes = ReadChunks((uint)(indices[i] * sectionSize), sectionSize, numberOfAttempts, continuePredicate)
                        .SelectMany(chunk => chunk).ToArray();
                    if (_cancelled)
                        break;
                    if (bytes.Length != sectionSize)
                        throw new InvalidDataException($"Секция {indices[i]} прочитана не полностью.");
                    file.WriteSection(section.Index, section.IsEmpty, section.ShortDateTime?.DateTime ?? DateTime.MinValue, bytes);
                    ProgressChanged?.Invoke(this, 100.0 * (i + 1) / indices.Count);
                }
            }
        }

        /// <summary>
        /// One UpdateInfo per update slot; the device's silence after the last one ends the list.
        /// </summary>
        public IEnumerable<UpdateInfo> GetAllUpdateInfos()
        {
            var infos = new List<UpdateInfo>();
            try
            {
                foreach (var answer in _device.Send(new GetUpdateInfos(), p => true))
                {
                    if (answer is UpdateInfo info)
                        infos.Add(info);
                }
            }
            catch (TimeoutException)
            {
            }
            return infos;
        }

        /// <summary>
        /// Uploads the file into update slot updateNumber, block by block; an Error answer fails
        /// the block's attempt.
        /// </summary>
        public void UploadUpdate(string srcFile, byte updateNumber, int numberOfAttempts, Func<bool> continuePredicate)
        {
            _cancelled = false;
            ProgressChanged?.Invoke(this, 0);
            var bytes = File.ReadAllBytes(srcFile);
            var blocks = Math.Max(1, (bytes.Length + UploadBlock.BlockSize - 1) / UploadBlock.BlockSize);
            if (blocks > ushort.MaxValue + 1)
                throw new InvalidDataException("Файл обновления слишком велик.");
            for (var block = 0; block < blocks; block++)
            {
                var request = new UploadBlock
                {
                    Number = updateNumber,
                    BlockNumber = (ushort)block,
                    Bytes = bytes.Skip(block * UploadBlock.BlockSize).Take(UploadBlock.BlockSize).ToArray()
                };
                var answer = Retry(() =>
                {
                    var acknowledge = Ask<Acknowledge>(request);
                    if (acknowledge.Result != AcknowledgeResults.Ok)
                        throw new InvalidDataException($"Устройство отклонило блок {request.BlockNumber} обновления {updateNumber}.");
                    return acknowledge;
                }, numberOfAttempts, continuePredicate);
                if (answer == null)
                    return;
                ProgressChanged?.Invoke(this, 100.0 * (block + 1) / blocks);
            }
        }

        /// <summary>
        /// Stores the info and raises StateChanged (Ready) even when already Ready, so that
        /// listeners re-read StorageInfo.
        /// </summary>
        private void SetInfo(Info info)
        {
            StorageInfo = info;
            _state = ComponentStates.Ready;
            StateChanged?.Invoke(this, _state);
        }

        private IEnumerable<byte[]> ReadChunks(uint byteOffset, uint length, int numberOfAttempts, Func<bool> continuePredicate)
        {
            var end = (long)byteOffset + length;
            for (long offset = byteOffset; offset < end && !_cancelled; offset += ReadRequest.MaxLength)
            {
                var size = (uint)Math.Min(ReadRequest.MaxLength, end - offset);
                var chunk = Retry(() => ReadChunk((uint)offset, size), numberOfAttempts, continuePredicate);
                if (chunk == null)
                    yield break;
                if (chunk.Length > 0)
                    yield return chunk;
                if (chunk.Length < size)
                    yield break;
            }
        }

        private byte[] ReadChunk(uint offset, uint length)
        {
            var bytes = new List<byte>();
            foreach (var answer in _device.Send(new ReadRequest { ByteOffset = offset, Length = length }, p => true))
            {
                if (!(answer is Data data) || data.ByteOffset != offset + bytes.Count)
                    throw new InvalidDataException($"Неверный ответ на чтение с {offset}.");
                bytes.AddRange(data.Bytes);
                if (bytes.Count >= length || data.Bytes.Length == 0)
                    break;
            }
            return bytes.ToArray();
        }

        /// <summary>
        /// Every section's metadata in index order; null when cancelled.
        /// </summary>
        private List<SectionMetadata> ReadMetadata(int numberOfAttempts, Func<bool> continuePredicate)
        {
            if (StorageInfo == null)
            {
                var info = Retry(() => Ask<Info>(new GetInfo()), numberOfAttempts, continuePredicate);
                if (info == null)
                    return null;
                SetInfo(info);
            }
            var count = StorageInfo.SectionsCount;
            return Retry(() =>
            {
                var metadata = new List<SectionMetadata>();
                foreach (var answer in _device.Send(new GetAllMetadata(), p => metadata.Count < count))
                    metadata.Add(answer as SectionMetadata ?? throw new InvalidDataException("Неверный ответ на запрос метаданных."));
                return metadata.OrderBy(m => m.Index).ToList();
            }, numberOfAttempts, continuePredicate);
        }

        private T Ask<T>(Packet request) where T : Packet
        {
            return _device.Send(request) as T ?? throw new InvalidDataException($"Неверный ответ на {request.GetType().Name}.");
        }

        /// <summary>
        /// The request's result, asked again by the rule above; null when cancelled.
        /// </summary>
        private T Retry<T>(Func<T> request, int numberOfAttempts, Func<bool> continuePredicate) where T : class
        {
            for (var attempt = 1; !_cancelled; attempt++)
            {
                try
                {
                    return request();
                }
                catch (Exception ex) when (ex is TimeoutException || ex is InvalidDataException)
                {
                    if (attempt % Math.Max(1, numberOfAttempts) == 0 && !_cancelled && !continuePredicate())
                        throw;
                }
            }
            return null;
        }
    }
}
