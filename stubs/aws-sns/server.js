// Stand-in for Amazon SNS (the AWS Query protocol as AWSSDK.SimpleNotificationService 3.7 sends it): Publish to a
// topic, a phone number or a platform endpoint, and the platform endpoints (CreatePlatformEndpoint,
// GetEndpointAttributes, SetEndpointAttributes, DeleteEndpoint). Each message published is appended as one JSON line
// to <data>/published.jsonl; endpoints are kept in memory. Signatures are not checked.
// Usage: node server.js [port] [data folder]   (defaults: 4575 and the current folder)
'use strict';
const http = require('http');
const fs = require('fs');
const path = require('path');
const crypto = require('crypto');

const port = Number(process.argv[2] || 4575);
const data = process.argv[3] || '.';
const endpoints = new Map(); // endpoint ARN -> Map of attributes (Token, CustomUserData, Enabled)

class SnsError extends Error {
  constructor(status, code, message) { super(message); this.status = status; this.code = code; }
}

const xml = s => String(s).replace(/&/g, '&amp;').replace(/</g, '&lt;').replace(/>/g, '&gt;');

// Attributes.entry.N.key / Attributes.entry.N.value as the Query protocol flattens a map.
function attributes(form) {
  const map = new Map();
  for (let n = 1; form.has(`Attributes.entry.${n}.key`); n++)
    map.set(form.get(`Attributes.entry.${n}.key`), form.get(`Attributes.entry.${n}.value`));
  return map;
}

function endpoint(form) {
  const arn = form.get('EndpointArn');
  if (!endpoints.has(arn)) throw new SnsError(404, 'NotFound', 'Endpoint does not exist');
  return [arn, endpoints.get(arn)];
}

const actions = {
  Publish(form) {
    const target = form.get('TargetArn');
    if (target && target.includes(':endpoint/')) {
      const [, attrs] = endpoint(new Map([['EndpointArn', target]]));
      if (attrs.get('Enabled') !== 'true') throw new SnsError(400, 'EndpointDisabled', 'Endpoint is disabled');
    }
    if (!form.get('TopicArn') && !target && !form.get('PhoneNumber'))
      throw new SnsError(400, 'InvalidParameter', 'Invalid parameter: TopicArn or TargetArn Reason: no value for required parameter');
    const messageId = crypto.randomUUID();
    const published = { MessageId: messageId, Time: new Date().toISOString() };
    for (const key of ['TopicArn', 'TargetArn', 'PhoneNumber', 'Subject', 'MessageStructure', 'Message']) if (form.has(key)) published[key] = form.get(key);
    fs.appendFileSync(path.join(data, 'published.jsonl'), JSON.stringify(published) + '\n');
    return `<PublishResult><MessageId>${messageId}</MessageId></PublishResult>`;
  },
  CreatePlatformEndpoint(form) {
    const application = form.get('PlatformApplicationArn'), token = form.get('Token');
    if (!application || !token) throw new SnsError(400, 'InvalidParameter', 'Invalid parameter: PlatformApplicationArn or Token');
    const attrs = new Map([['Enabled', 'true'], ['Token', token], ['CustomUserData', form.get('CustomUserData') || ''], ...attributes(form)]);
    for (const [arn, known] of endpoints) {
      if (!arn.startsWith(application.replace(':app/', ':endpoint/') + '/') || known.get('Token') !== token) continue;
      if ([...attrs].every(([k, v]) => known.get(k) === v)) return `<CreatePlatformEndpointResult><EndpointArn>${xml(arn)}</EndpointArn></CreatePlatformEndpointResult>`;
      throw new SnsError(400, 'InvalidParameter', `Invalid parameter: Token Reason: Endpoint ${arn} already exists with the same Token, but different attributes.`);
    }
    const arn = `${application.replace(':app/', ':endpoint/')}/${crypto.randomUUID()}`;
    endpoints.set(arn, attrs);
    return `<CreatePlatformEndpointResult><EndpointArn>${xml(arn)}</EndpointArn></CreatePlatformEndpointResult>`;
  },
  GetEndpointAttributes(form) {
    const [, attrs] = endpoint(form);
    const entries = [...attrs].map(([k, v]) => `<entry><key>${xml(k)}</key><value>${xml(v)}</value></entry>`).join('');
    return `<GetEndpointAttributesResult><Attributes>${entries}</Attributes></GetEndpointAttributesResult>`;
  },
  SetEndpointAttributes(form) {
    const [, attrs] = endpoint(form);
    for (const [k, v] of attributes(form)) attrs.set(k, v);
    return '';
  },
  DeleteEndpoint(form) {
    endpoints.delete(form.get('EndpointArn'));
    return '';
  }
};

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', chunk => chunks.push(chunk));
  req.on('end', () => {
    const body = Buffer.concat(chunks).toString();
    const form = new URLSearchParams(body);
    const action = form.get('Action');
    const requestId = crypto.randomUUID();
    let status = 200, text;
    try {
      if (!actions[action]) throw new SnsError(400, 'InvalidAction', `The action ${action} is not valid for this web service.`);
      text = `<${action}Response xmlns="http://sns.amazonaws.com/doc/2010-03-31/">${actions[action](form)}` +
        `<ResponseMetadata><RequestId>${requestId}</RequestId></ResponseMetadata></${action}Response>`;
    } catch (e) {
      if (!(e instanceof SnsError)) throw e;
      status = e.status;
      text = `<ErrorResponse xmlns="http://sns.amazonaws.com/doc/2010-03-31/"><Error><Type>Sender</Type><Code>${e.code}</Code>` +
        `<Message>${xml(e.message)}</Message></Error><RequestId>${requestId}</RequestId></ErrorResponse>`;
    }
    res.writeHead(status, { 'Content-Type': 'text/xml', 'x-amzn-RequestId': requestId });
    res.end(text);
  });
}).listen(port, '127.0.0.1', () => console.log(`SNS stand-in on http://127.0.0.1:${port}/, publishes kept in ${path.resolve(data, 'published.jsonl')}`));
