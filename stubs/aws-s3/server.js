// Stand-in for Amazon S3 (the REST protocol as AWSSDK.S3 3.7 sends it, path-style addressing): GetObject reads the
// object <key> of bucket <bucket> from the file <data>/<bucket>/<key>. Signatures are not checked.
// Usage: node server.js [port] [data folder]   (defaults: 4572 and the current folder)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const port = Number(process.argv[2] || 4572);
const data = path.resolve(process.argv[3] || '.');

function error(res, status, code, message, resource) {
  res.writeHead(status, { 'Content-Type': 'application/xml' });
  res.end(`<?xml version="1.0" encoding="UTF-8"?><Error><Code>${code}</Code><Message>${message}</Message><Resource>${resource}</Resource><RequestId>${crypto.randomUUID()}</RequestId></Error>`);
}

http.createServer((req, res) => {
  const url = new URL(req.url, 'http://127.0.0.1');
  const [bucket, ...key] = url.pathname.split('/').slice(1).map(decodeURIComponent);
  req.resume();
  req.on('end', () => {
    if (req.method !== 'GET' || !bucket || !key.length) return error(res, 405, 'MethodNotAllowed', 'The specified method is not allowed against this resource.', url.pathname);
    if (!fs.existsSync(path.join(data, bucket))) return error(res, 404, 'NoSuchBucket', 'The specified bucket does not exist', url.pathname);
    const file = path.resolve(data, bucket, key.join('/'));
    if (!file.startsWith(path.join(data, bucket) + path.sep) || !fs.existsSync(file) || !fs.statSync(file).isFile())
      return error(res, 404, 'NoSuchKey', 'The specified key does not exist.', url.pathname);
    const object = fs.readFileSync(file);
    res.writeHead(200, {
      'Content-Type': 'application/octet-stream', 'Content-Length': object.length, 'Last-Modified': fs.statSync(file).mtime.toUTCString(),
      'ETag': `"${crypto.createHash('md5').update(object).digest('hex')}"`, 'x-amz-request-id': crypto.randomUUID()
    });
    res.end(object);
  });
}).listen(port, '127.0.0.1', () => console.log(`S3 stand-in on http://127.0.0.1:${port}/, objects read from ${data}/<bucket>/<key>`));
