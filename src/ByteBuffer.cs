using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Brarenix.Musketeer.Shared.RILShared;
using Brarenix.Musketeer.Server.Messages.Protocol825;

namespace Brarenix.Musketeer.Server
{
	public class ByteBuffer: IEnumerable<byte>
	{
		/// <summary>
		/// Capacity of bytIn. CheckAnswer refuses a chunk once iInPtr plus its length would reach
		/// 4096, so at most 4095 bytes are held.
		/// </summary>
		private const int BUFFER_SIZE = 4096;
		
		/// <summary>
		/// After a clear, new data lands at index 2 behind two zero bytes. A start frame copied
		/// there is found at 2, which gives a DLE position of 1.
		/// </summary>
		private const int POINTER_START_POSITION = 2;
		/// <summary>
		/// Delegate for verification of checksum.
		/// </summary>
		public VerifyChecksumDelegate VerifyChecksum { get; set; }
		
		/// <summary>
		/// Delegate for pooling cycle control.
		/// </summary>
		public ContinuePoolingDelegate ContinuePooling { get; set; }
		
		/// <summary>
		/// Indicates whether log all headers that are invalid.
		/// </summary>
		public static bool LogHeaderErrors { get; set; }
		
		/// <summary>
		/// Detect whether we know that answer is needed or not.
		/// </summary>
		public bool AnswerRequired { get; set; }
		
		/// <summary>
		/// Returns byte from byte buffer.
		/// </summary>
		/// <param name="i">index in byte array</param>
		/// <returns>byte</returns>
		public byte this[int i]
		{
			get
			{
				return bytIn[i];
			}
		}
		
		/// <summary>
		/// Inner buffer for arriving messages.
		/// </summary>
		protected readonly byte[] bytIn = new byte[BUFFER_SIZE];
	
		/// <summary>
		/// Guards bytIn and iInPtr in CheckAnswer, CopyFrom and ClearBuffer. The readers below do
		/// not take it.
		/// </summary>
		private readonly object objBufferLock = new object();
		
		private int iInPtr;

		/// <summary>
		/// Used by non-generic enumeration.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// Finds the array inside another array. (Something like IndexOf, but works with an array.)
		/// </summary>
		private static int FindSubArray(IList<byte> arr, IList<byte> sub, int start, int length)
		{
			// A match must start below length - sub.Count. With length 10 and a 4-byte pattern,
			// the last start tried is 5. Returns -1 when the pattern does not fit.
			for (int i = start; i < length - sub.Count; i++)
			{
				int j = 0;
				for (; j < sub.Count; j++)
				if (arr[i + j] != sub[j])
					break;

				if (j == sub.Count)
					return i;
			}
			return -1;
		}		
		
		/// <summary>
		/// Resets the pointer to its initial position outside the header. 
		/// </summary>
		private void ResetPointer()
		{
			iInPtr = POINTER_START_POSITION;
		}
		
		/// <summary>
		/// Resets the pointer to DLE char at the desired position.
		/// </summary>
		private void ResetPointer(int i)
		{
			iInPtr = i;
		}
		
		/// <summary>
		/// Checks incoming byte buffer for complete messages. Performs validation of headers, versions, checksums.
		/// </summary>
		/// <param name="data">data to check</param>
		/// <param name="checkver">check version number in the header or not</param>
		/// <param name="msgNum">message number</param>
		/// <param name="ticket">ticket used to decrypt the message</param>
		/// <returns>Returns DLE position if find one valid message in byte buffer, returns -1 if message not found.</returns>
		public int CheckAnswer(byte[] data, bool checkver, int msgNum, byte[] ticket)
		{
			lock (objBufferLock)
			{
				//Check for buffer overflow
				if ((iInPtr + data.Length) >= bytIn.Length) 
				{
					if (LogHeaderErrors)
						RILCommonDebug.DBG("Buffer overflow", false);

					// On overflow both the held bytes and this chunk are dropped, and the pointer
					// goes to 0, not to the start position 2.
					iInPtr = 0;
					return -1;
				}
	
				// A start frame inside the new chunk means any partial frame already held is
				// abandoned before the chunk is appended.
				if (FindSubArray(data, GetStartFrame(), 0, data.Length) != -1)
					ClearBuffer();

				//Fill message buffer
				Array.Copy(data, 0, bytIn, iInPtr, data.Length);
				iInPtr += data.Length;
				// This stays empty unless LogHeaderErrors is set, a static flag shared by all
				// buffers.
				string bufferDump = GetStringValue();
				
				int iSpDLE = FindSubArray(bytIn, GetStartFrame(), 0, iInPtr - 1);
				if (iSpDLE == -1)
				{
					if (LogHeaderErrors && data.Length > 1)
						RILCommonDebug.DBG("Can't find start of message: " + bufferDump, false);

					return -1;
				}
				// Step back to the byte before the start frame. Every offset below counts from
				// there.
				iSpDLE--;
				
				// More than five bytes of leading junk are cut so that byte lands at index 0, and
				// the search repeated afterwards yields 0.
				if (iSpDLE > 5)
				{
					ShiftInBuffer(iSpDLE);
					
					iSpDLE = FindSubArray(bytIn, GetStartFrame(), 0, iInPtr - 1) - 1;
					bufferDump = GetStringValue();
				}

				//All messages less than one byte or only DLE not allowed
				if (iSpDLE + SizeOffset >= iInPtr)
				{
					if (LogHeaderErrors)
						RILCommonDebug.DBG("Can't find length of message: " + bufferDump, false);

					// The size byte has not arrived yet. The bytes stay buffered for the next
					// call.
					return -1;
				}
				
				// In the base format, a size byte of 16 at pos 0 gives size 25 and totalLength 25.
				int size = GetSize(iSpDLE);
				int totalLength = GetTotalLength(iSpDLE, size);
				
				if (totalLength > iInPtr)
				{
					if (LogHeaderErrors)
						RILCommonDebug.DBG("Can't find end of message: " + bufferDump, false);

					// The frame is incomplete. The bytes are kept until more data arrives.
					return -1;
				}
				
				// VerifyChecksum must be assigned by now, because a null delegate throws here. The
				// checksum covers the bytes as received, before decryption.
				if (!VerifyChecksum(bytIn, iSpDLE + 4, totalLength))
				{
					if (LogHeaderErrors)
						RILCommonDebug.DBG("Verification of the message failed: " + bufferDump, false);

					return -1;
				}

				// Decryption rewrites bytIn in place. The base returns false, so the dump is
				// refreshed only for buffers that decrypt.
				if (DecryptFrame(ticket, iSpDLE + 4, totalLength))
					bufferDump = GetStringValue();
				
				//If message number inside message after header conversion
				if ((checkver) && (bytIn[iSpDLE + VersionOffset] != msgNum) && (bytIn[iSpDLE + VersionOffset] != 0))
				{
					if (LogHeaderErrors)
						RILCommonDebug.DBG("Invalid number of message: " + bufferDump, false);

					// A zero at VersionOffset is accepted for any msgNum. On a mismatch
					// ContinuePooling must be set, and the frame is cut off so the next call
					// starts after it.
					ContinuePooling(false);
					ShiftInBuffer(iSpDLE + size);
					return -1;
				}

				// Nothing is removed on success. The caller reads the frame from here and clears
				// or shifts the buffer itself.
				return iSpDLE;
			}
		}
		
		protected virtual int SizeOffset
		{
			get
			{
				return 9;
			}
		}
		
		protected virtual int VersionOffset
		{
			get
			{
				return 8;
			}
		}
		
		protected virtual int GetTotalLength(int pos, int size)
		{
			return pos + size;
		}

		/// <summary>
		/// Calculates size of the message from byte buffer
		/// </summary>
		protected virtual int GetSize(int pos)
		{
			// A raw byte of 0 gives 9, and 255 gives 264.
			return bytIn[pos + SizeOffset] + 9;
		}
		
		/// <summary>
		/// Calulates start position to find in byte buffer
		/// </summary>
		protected virtual byte[] GetStartFrame()
		{
			return new byte[] { 0xFF, 0xFF, 0x55, 0x01 };
		}
		
		/// <summary>
		/// Returns string representatiin of byte buffer. Works only if <see cref="LogHeaderErrors"/> is
		/// set to <c>true</c> to avoid unnecessary work.
		/// </summary>
		/// <returns></returns>
		private string GetStringValue()
		{
			StringBuilder sb = new StringBuilder();

			if (LogHeaderErrors)
			{
				for (int i = 0; i < iInPtr; i++)
				{
					sb.Append(bytIn[i].ToString("X2"));
					sb.Append(" ");
				}
			}
			string result = sb.ToString();
			return result;
		}
		
		/// <summary>
		/// Decrypts messages if the encryption is used. 
		/// </summary>
		/// <returns></returns>
		protected virtual bool DecryptFrame(byte[] ticket, int pos, int len)
		{
			return false;
		}
		
		/// <summary>
		/// Check whether all elements in array are the same as pattern.
		/// </summary>
		public static bool IsArrayUniform(IEnumerable<byte> arr, byte pattern)
		{
			return arr.All(b => b == pattern);
		}

		/// <summary>
		/// Checks whether the arrays are the same. 
		/// </summary>
		/// <returns>
		/// Returns <c>true</c> if arrays are same size and all elements in both 
		/// arrays are the same, otherwise <c>false</c>.
		/// </returns>
		public static bool CompareArrays(ICollection<byte> arr1, IList<byte> arr2)
		{
			// The Count check runs first, so arr2[i] is never indexed past its end.
			return arr1.Count == arr2.Count && arr1.Where((t, i) => t != arr2[i]).Any() == false;
		}

		/// <summary>
		/// Prints values of byte collection in start + count to string.
		/// </summary>
		public static string ByteArrToString(IEnumerable<byte> arr, int start, int count)
		{
			return arr.Skip(start).Take(count).Aggregate("", 
				(current, b) => current + b.ToString("X2") + " ");
		}
		
		/// <summary>
		/// Prints values of byte collection to string.
		/// </summary>
		public static string ByteArrToString(IEnumerable<byte> arr)
		{
			return arr.Aggregate("", 
				(current, b) => current + b.ToString("X2") + " ");
		}

		/// <summary>
		/// Returns string representation of part of the byte buffer.
		/// </summary>
		public string ToString(int start, int count)
		{
			return ByteArrToString(bytIn, start, count);
		}

		/// <summary>
		/// Gets strongly-typed enumerator for byte buffer.
		/// </summary>
		public IEnumerator<byte> GetEnumerator()
		{
			// Enumerates all 4096 bytes, not only those below iInPtr.
			return ((IEnumerable<byte>)bytIn).GetEnumerator();
		}

		/// <summary>
		/// Shifts data in byte buffer on index position. Cuts off a part of the byte buffer.  
		/// </summary>
		/// <param name="pos">index of first used position in byte buffer</param>
		public void ShiftInBuffer(int pos)
		{
			// Negative positions leave the buffer unchanged.
			if (pos >= 0)
			{
				// Bytes past the new end are left as they were, not zeroed.
				for (int i = 0; i < iInPtr && i + pos < bytIn.Length; i++)
					bytIn[i] = bytIn[i + pos];
	
				iInPtr -= pos;
				
				// Shifting by more than the filled part empties the buffer instead of leaving a
				// negative pointer.
				if (iInPtr < 0)
					iInPtr = 0;
			}
		}

		/// <summary>
		/// Calls the other CheckAnswer function with ticket paramerter set to null.
		/// </summary>
		public int CheckAnswer(byte[] data, bool checkver, int msgNum)
		{
			return CheckAnswer(data, checkver, msgNum, null);
		}

		/// <summary>
		/// Copies part of byte buffer to byte array.
		/// </summary>
		public void CopyTo(int start, byte[] arr)
		{
			CopyTo(start, arr, arr.Length);
		}

		/// <summary>
		/// Copies part of byte buffer to byte array.
		/// </summary>
		/// <param name="start">index in byte array</param>
		/// <param name="arr">byte array to copy data into</param>
		/// <param name="len">length</param>
		public void CopyTo(int start, byte[] arr, int len)
		{
			// This copy is not locked and is not bounded by iInPtr.
			Array.Copy(bytIn, start, arr, 0, len);
		}

		/// <summary>
		/// Copies to byte buffer from byte array.
		/// </summary>
		public void CopyFrom(byte[] arr)
		{
			lock (objBufferLock)
			{
				// There is no capacity check here, unlike CheckAnswer. Array.Copy throws if arr
				// does not fit after iInPtr.
				Array.Copy(arr, 0, bytIn, iInPtr, arr.Length);
				iInPtr += arr.Length;
			}
		}

		/// <summary>
		/// Gets ascii string from byte buffer.
		/// </summary>
		/// <param name="index">index in byte buffer</param>
		/// <param name="count">ascii filled size in the buffer</param>
		/// <returns></returns>
		public string GetString(int index, int count)
		{
			return Encoding.ASCII.GetString(bytIn, index, count);
		}

		/// <summary>
		/// Gets ascii string from byte buffer. 
		/// </summary>
		/// <returns></returns>
		public string GetString()
		{
			return GetString(0, iInPtr);
		}

		/// <summary>
		/// Get byte buffer as byte array.
		/// </summary>
		/// <param name="start">index</param>
		/// <param name="len">length</param>
		public byte[] GetArray(int start, int len)
		{
			byte[] arr = new byte[len];
			Array.Copy(bytIn, start, arr, 0, len);
			return arr;
		}

		/// <summary>
		/// Cleans byte buffer to zero.
		/// </summary>
		public void ClearBuffer()
		{
			lock (objBufferLock)
			{
				// Only the filled part is zeroed.
				for (int i = 0; i < iInPtr; i++)
					bytIn[i] = 0;

				ResetPointer();
			}
		}
		
		/// <summary>
		/// Cleans byte buffer to zero.
		/// </summary>
		/// <param name="num">Index of first unset value in byte buffer</param>
		public void ClearBuffer(int num)
		{
			lock (objBufferLock)
			{
				for (int i = 0; i < iInPtr; i++)
					bytIn[i] = 0;

				ResetPointer(num);
			}
		}

		/// <summary>
		/// Returns the inner byte buffer.
		/// </summary>
		public byte[] ToArray()
		{
			// Returns the live inner array, not a copy, so writes through it change the buffer.
			return bytIn;
		}
	}

	public sealed class Ac825ByteBuffer : ByteBuffer
	{
		protected override int SizeOffset
		{
			get
			{
				// In 825 frames the size byte sits 4 after the DLE position and is used as is,
				// without adding 9.
				return 4;
			}
		}
		
		/// <summary>
		/// Indicates whether it is a main panel buffer.
		/// </summary>
		public bool IsMainBuffer { get; set; }
		
		protected override int VersionOffset
		{
			get
			{
				return 9;
			}
		}
		
		/// <summary>
		/// Decrypts the array using the specified ticket.
		/// </summary>
		protected override bool DecryptFrame(byte[] ticket, int pos, int len)
		{
			// Pos is the DLE position plus 4, so decryption starts 5 bytes after the DLE and runs
			// through index len inclusive, in 16-byte blocks written back in place.
			int realPos = pos + 1;
			byte[] msg = bytIn.Skip(realPos).Take(len - realPos + 1).ToArray();
			for (int i = 0; i < msg.Length; i += 16)
			{
				byte[] dec = BaseAc825ProtocolMessage.DecipherBlock(msg.Skip(i).Take(16).ToArray(), ticket);
				Array.ConstrainedCopy(dec, 0, bytIn, realPos + i, dec.Length);
			}
			// Always true, so CheckAnswer rebuilds its dump after decrypting.
			return true;
		}

		protected override int GetTotalLength(int pos, int size)
		{
			// For example, size 10 at pos 0 gives FillToFrameLen(16) + 4.
			return BaseAc825ProtocolMessage.FillToFrameLen(size + 6) + pos + 4;
		}
		
		protected override byte[] GetStartFrame()
		{
			// Three bytes, without the trailing 0x01 of the base frame.
			return new byte[] { 0xFF, 0xFF, 0x55};
		}
		
		protected override int GetSize(int pos)
		{
			return bytIn[pos + SizeOffset];
		}
	}
}
