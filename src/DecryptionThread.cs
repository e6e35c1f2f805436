/*
 * Decrypts length-prefixed RSA ciphertext on the .NET thread pool. QueueDecryption wraps a
 * connection and its bytes in a DecryptionTask, queues DoDecryption and returns the task at once.
 * The caller then polls IsDecryptionComplete until DoDecryption sets DecryptedData. Input is a run
 * of blocks, each a two-byte little-endian length followed by that many cipher bytes, ended by a
 * zero length. Each decrypted block loses its first 8 bytes. Malformed input is logged and
 * dropped, and its task never completes. Every queued task uses the instance's one RSA provider
 * and its timing counters.
 */
using Framework;
using System.Security.Cryptography;
using System.Net.Sockets;
using System.Threading;
using System;

public class DecryptionThread
{
    private UnityEngine.Logger logger = Logging.GetLogger(typeof(DecryptionThread));

    RSACryptoServiceProvider rsaCrypto = null;
    float totalDecryptionTime = 0;
    int totalDecrypts = 0;

    public DecryptionThread(RSAParameters privateKey)
    {
        rsaCrypto = new RSACryptoServiceProvider();
        rsaCrypto.ImportParameters(privateKey);
    }

	void DoDecryption(System.Object decryptionTask)
	{
        long startTime = System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond;

        DecryptionTask task = (DecryptionTask)decryptionTask;
        byte[] encryptedData = task.encryptedData;

        if( encryptedData == null || encryptedData.Length < 2 )
        {
            logger.Log("Discarding malformed encrypted data");
            return;
        }

        // Sized to the input length as an upper bound; the check before each copy keeps writes
        // inside it, and the array is trimmed at the end.
        byte[] decryptedData = new byte[encryptedData.Length];
        int inputIndex = 0;
        int outputIndex = 0;
        // Little-endian length: bytes 0x80 0x01 give 0x180 = 384, and 0 ends the loop.
        int blockLength = encryptedData[inputIndex++] | encryptedData[inputIndex++]<<8;

        while( blockLength > 0 )
        {
            // Needs room for the block plus the next two-byte length. With 10 bytes and inputIndex
            // 2, a length of 6 passes and 7 is rejected, so the terminator must be present.
            if( blockLength > encryptedData.Length - inputIndex - 2 )
            {
                logger.Log("Discarding malformed encrypted data");
                return;
            }
            byte[] blockEncryptedData = new byte[blockLength];
            Array.Copy(encryptedData, inputIndex, blockEncryptedData, 0, blockLength);
            byte[] blockRawDecryptedData;
            try
            {
                // false selects PKCS#1 v1.5 padding rather than OAEP; one bad block drops the
                // whole message.
                blockRawDecryptedData = rsaCrypto.Decrypt(blockEncryptedData, false);
            }
            catch( CryptographicException )
            {
                logger.Log("Discarding malformed encrypted data");
                return;
            }
            // Each plaintext must have the 8 leading bytes that get skipped, and the rest must fit
            // in the output space that is left.
            if( blockRawDecryptedData.Length < 8 || blockRawDecryptedData.Length - 8 > decryptedData.Length - outputIndex )
            {
                logger.Log("Discarding malformed encrypted data");
                return;
            }
            Array.Copy(blockRawDecryptedData, 8, decryptedData, outputIndex, blockRawDecryptedData.Length - 8);
            outputIndex += blockRawDecryptedData.Length - 8;
            inputIndex += blockLength;
            
            blockLength = encryptedData[inputIndex++] | encryptedData[inputIndex++]<<8;
        }

        totalDecryptionTime += (System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond) - startTime;
        ++totalDecrypts;
        logger.Log("Average decryption time: " + (totalDecryptionTime / (float)totalDecrypts) + "ms");

        Array.Resize(ref decryptedData, outputIndex);
        // Assigned last, after the trim, because a non-null value is what marks the task complete;
        // input of just 0x00 0x00 gives an empty but complete result.
        task.DecryptedData = decryptedData;
	}

    public DecryptionTask QueueDecryption(NetworkConnection connection, byte[] encryptedData)
    {
        DecryptionTask decryptionTask = new DecryptionTask(connection, encryptedData);
        ThreadPool.QueueUserWorkItem(new WaitCallback(DoDecryption), decryptionTask);
        return decryptionTask;
    }

    public class DecryptionTask
    {
        public readonly NetworkConnection connection;
        public readonly byte[] encryptedData;
        public DecryptionTask(NetworkConnection connection, byte[] encryptedData)
        {
            this.connection = connection;
            this.encryptedData = encryptedData;
        }

        public byte[] DecryptedData { get; set; }

        public bool IsDecryptionComplete()
        {
            return DecryptedData != null;
        }
    }
}
