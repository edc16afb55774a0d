// Stands in for LumenWorks.Framework.IO.Csv.CsvReader (LumenWorks CSV reader, a third-party
// library not served here): only the members CsvDataConnection calls. Fields are split at the
// delimiter; a field in double quotes may hold delimiters, line breaks and doubled quotes.
// Unquoted fields are trimmed and empty lines skipped, as the original reader does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace LumenWorks.Framework.IO.Csv
{
    /// <summary>
    /// The reader's RaiseEvent action is not offered here.
    /// </summary>
    public enum ParseErrorAction
    {
        ThrowException,
        AdvanceToNextLine
    }

    public class CsvReader : IDisposable
    {
        private const char Quote = '"';

        private readonly TextReader _reader;
        private readonly bool _hasHeaders;
        private readonly char _delimiter;
        private bool _initialized;
        private string[] _headers = new string[0];
        private int _fieldCount;
        private string[] _pending;
        private string[] _fields;

        public CsvReader(TextReader reader, bool hasHeaders, char delimiter)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");
            _reader = reader;
            _hasHeaders = hasHeaders;
            _delimiter = delimiter;
            DefaultParseErrorAction = ParseErrorAction.ThrowException;
        }

        public ParseErrorAction DefaultParseErrorAction { get; set; }

        /// <summary>True when the record last read was malformed (it holds no fields then).</summary>
        public bool ParseErrorFlag { get; private set; }

        public int FieldCount
        {
            get
            {
                EnsureInitialized();
                return _fieldCount;
            }
        }

        public string[] GetFieldHeaders()
        {
            EnsureInitialized();
            return (string[])_headers.Clone();
        }

        public string this[int field]
        {
            get
            {
                if (_fields == null)
                    throw new InvalidOperationException("No current record.");
                return _fields[field];
            }
        }

        public bool ReadNextRecord()
        {
            EnsureInitialized();
            string[] record = _pending;
            _pending = null;
            string error = null;
            if (record == null)
                record = ReadRecord(out error);
            if (record == null)
            {
                _fields = null;
                return false;
            }
            if (error == null && record.Length != _fieldCount)
                error = string.Format("The record has {0} fields, {1} were expected.", record.Length, _fieldCount);
            ParseErrorFlag = error != null;
            _fields = ParseErrorFlag ? null : record;
            // A malformed record throws FormatException here; the reader throws its own
            // MalformedCsvException.
            if (ParseErrorFlag && DefaultParseErrorAction == ParseErrorAction.ThrowException)
                throw new FormatException(error);
            return true;
        }

        public void Dispose()
        {
            _reader.Dispose();
        }

        private void EnsureInitialized()
        {
            if (_initialized)
                return;
            _initialized = true;
            string error;
            string[] first = ReadRecord(out error);
            if (first == null)
                return;
            if (error != null)
                throw new FormatException(error);
            _fieldCount = first.Length;
            if (_hasHeaders)
                _headers = first;
            else
                _pending = first;
        }

        // Reads one record, skipping empty lines; null at the end of the text.
        // A malformed record is read up to its line end and reported in error.
        private string[] ReadRecord(out string error)
        {
            error = null;
            // Lines starting with '#' are read as data here; the reader skips them as comments by
            // default.
            int c = _reader.Peek();
            while (c == '\r' || c == '\n')
            {
                _reader.Read();
                c = _reader.Peek();
            }
            if (c < 0)
                return null;

            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            bool fieldStart = true;
            while (true)
            {
                c = _reader.Read();
                if (c < 0 || (!quoted && (c == '\r' || c == '\n')))
                {
                    if (quoted)
                        error = "A quoted field is not closed.";
                    if (c == '\r' && _reader.Peek() == '\n')
                        _reader.Read();
                    fields.Add(quoted ? field.ToString() : field.ToString().Trim());
                    return fields.ToArray();
                }
                if (fieldStart && c == Quote)
                {
                    quoted = true;
                    fieldStart = false;
                    continue;
                }
                if (quoted && c == Quote)
                {
                    if (_reader.Peek() == Quote)
                    {
                        _reader.Read();
                        field.Append(Quote);
                        continue;
                    }
                    // closing quote: only spaces may follow before the delimiter or the line end
                    quoted = false;
                    string value = field.ToString();
                    while (_reader.Peek() == ' ')
                        _reader.Read();
                    int next = _reader.Peek();
                    if (next >= 0 && next != _delimiter && next != '\r' && next != '\n')
                    {
                        error = "Unexpected text after a closing quote.";
                        SkipLine();
                        fields.Add(value);
                        return fields.ToArray();
                    }
                    if (next == _delimiter)
                        _reader.Read();
                    else
                    {
                        if (next == '\r')
                            _reader.Read();
                        if (_reader.Peek() == '\n')
                            _reader.Read();
                        fields.Add(value);
                        return fields.ToArray();
                    }
                    fields.Add(value);
                    field.Length = 0;
                    fieldStart = true;
                    continue;
                }
                if (!quoted && c == _delimiter)
                {
                    fields.Add(field.ToString().Trim());
                    field.Length = 0;
                    fieldStart = true;
                    continue;
                }
                if (fieldStart && c == ' ' && !quoted)
                    continue;
                fieldStart = false;
                field.Append((char)c);
            }
        }

        private void SkipLine()
        {
            int c;
            while ((c = _reader.Read()) >= 0 && c != '\n')
            {
            }
        }
    }
}
