// Stand-in for the SSO sign-in provider (an OAuth 2.0 authorization server) that 008's SsoController checks tokens
// against: its authorization server "default" serves the discovery document
// (oauth2/default/.well-known/oauth-authorization-server) and its signing keys (oauth2/default/v1/keys, an RSA key
// made at start), and for a try signs an access token (RS256) for the user posted to oauth2/default/v1/token
// (form: username). Nobody is signed in for real: any username gets a token.
// Usage: node server.js [port]   (default 4590)
'use strict';
const http = require('http');
const crypto = require('crypto');

const port = Number(process.argv[2] || 4590);
const issuer = `http://127.0.0.1:${port}/oauth2/default`;
const { privateKey, publicKey } = crypto.generateKeyPairSync('rsa', { modulusLength: 2048 });
const kid = crypto.randomUUID();
const b64url = x => Buffer.from(typeof x === 'string' ? x : JSON.stringify(x)).toString('base64url');

function sign(username) {
  const now = Math.floor(Date.now() / 1000);
  const claims = { ver: 1, jti: crypto.randomUUID(), iss: issuer, aud: 'api://default', iat: now, exp: now + 3600, sub: username, scp: ['openid'] };
  const unsigned = `${b64url({ alg: 'RS256', kid, typ: 'JWT' })}.${b64url(claims)}`;
  return `${unsigned}.${crypto.sign('sha256', Buffer.from(unsigned), privateKey).toString('base64url')}`;
}

const discovery = {
  issuer,
  authorization_endpoint: `${issuer}/v1/authorize`,
  token_endpoint: `${issuer}/v1/token`,
  jwks_uri: `${issuer}/v1/keys`,
  response_types_supported: ['code', 'token'],
  grant_types_supported: ['password'],
  token_endpoint_auth_methods_supported: ['none'],
  code_challenge_methods_supported: ['S256']
};

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', chunk => chunks.push(chunk));
  req.on('end', () => {
    const body = Buffer.concat(chunks).toString();
    const send = (status, answer) => { res.writeHead(status, { 'Content-Type': 'application/json' }); res.end(JSON.stringify(answer)); };
    const path = new URL(req.url, issuer).pathname;
    if (req.method === 'GET' && path === '/oauth2/default/.well-known/oauth-authorization-server') return send(200, discovery);
    if (req.method === 'GET' && path === '/oauth2/default/v1/keys')
      return send(200, { keys: [Object.assign(publicKey.export({ format: 'jwk' }), { kid, use: 'sig', alg: 'RS256' })] });
    if (req.method === 'POST' && path === '/oauth2/default/v1/token') {
      const username = new URLSearchParams(body).get('username');
      if (!username) return send(400, { error: 'invalid_request', error_description: 'username is required' });
      return send(200, { token_type: 'Bearer', expires_in: 3600, access_token: sign(username), scope: 'openid' });
    }
    send(404, { error: 'not_found', error_description: `${req.method} ${path} is not served` });
  });
}).listen(port, '127.0.0.1', () => console.log(`SSO provider stand-in, issuer ${issuer}`));
