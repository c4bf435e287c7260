// Stand-in for Amazon SQS (the AWS JSON 1.0 protocol as AWSSDK.SQS 3.7 sends it): SendMessageBatch, with SQS's limits
// on a batch (at most 10 entries with distinct Ids, at most 1 MiB). Each message sent is appended as one JSON line
// to <data>/<queue name>.jsonl, the queue name being the last segment of the QueueUrl. Signatures are not checked.
// Usage: node server.js [port] [data folder]   (defaults: 4576 and the current folder)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const port = Number(process.argv[2] || 4576);
const data = process.argv[3] || '.';

class SqsError extends Error {
  constructor(code, message) { super(message); this.code = code; }
}

const actions = {
  SendMessageBatch(request) {
    const entries = request.Entries || [];
    if (!entries.length) throw new SqsError('EmptyBatchRequest', 'There should be at least one SendMessageBatchRequestEntry in the request.');
    if (entries.length > 10) throw new SqsError('TooManyEntriesInBatchRequest', `Maximum number of entries per request are 10. You have sent ${entries.length}.`);
    if (new Set(entries.map(x => x.Id)).size !== entries.length) throw new SqsError('BatchEntryIdsNotDistinct', 'Two or more batch entries in the request have the same Id.');
    const size = entries.reduce((n, x) => n + Buffer.byteLength(x.MessageBody || ''), 0);
    if (size > 1048576) throw new SqsError('BatchRequestTooLong', `Batch requests cannot be longer than 1048576 bytes. You have sent ${size} bytes.`);
    const queue = String(request.QueueUrl || '').split('/').pop();
    if (!queue) throw new SqsError('QueueDoesNotExist', 'The specified queue does not exist.');
    const successful = entries.map(x => {
      const sent = { MessageId: crypto.randomUUID(), Id: x.Id, MessageBody: x.MessageBody, DelaySeconds: x.DelaySeconds || 0, Time: new Date().toISOString() };
      fs.appendFileSync(path.join(data, queue + '.jsonl'), JSON.stringify(sent) + '\n');
      return { Id: x.Id, MessageId: sent.MessageId, MD5OfMessageBody: crypto.createHash('md5').update(x.MessageBody || '').digest('hex') };
    });
    return { Successful: successful, Failed: [] };
  }
};

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', chunk => chunks.push(chunk));
  req.on('end', () => {
    const body = Buffer.concat(chunks).toString();
    const action = String(req.headers['x-amz-target'] || '').replace(/^AmazonSQS\./, '');
    let status = 200, answer;
    try {
      if (!actions[action]) throw new SqsError('UnsupportedOperation', `${action} is not a supported operation.`);
      answer = actions[action](JSON.parse(body || '{}'));
    } catch (e) {
      if (!(e instanceof SqsError)) throw e;
      status = 400;
      answer = { __type: `com.amazonaws.sqs#${e.code}`, message: e.message };
    }
    res.writeHead(status, { 'Content-Type': 'application/x-amz-json-1.0', 'x-amzn-RequestId': crypto.randomUUID() });
    res.end(JSON.stringify(answer));
  });
}).listen(port, '127.0.0.1', () => console.log(`SQS stand-in on http://127.0.0.1:${port}/, messages kept in ${path.resolve(data)}/<queue>.jsonl`));
