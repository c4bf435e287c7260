// Stand-in for the Allegion Engage web API that 008's EngageHelpers and Engage controllers call, with basic auth:
// sites (POST engage/sites/register answers the new site's reference, POST engage/sites/invite, GET/PUT/DELETE
// engage/sites/{reference}), a site's devices (GET engage/devices/site/{reference}) and the firmware specs of a device
// type (GET engage/firmware/{deviceType}), read in pages of ?items=N&page=P with the X-Pagination header. Devices and
// firmware specs are what was posted (one object or an array) to those same paths. Everything is kept in memory.
// Usage: node server.js [port] [username:password]   (defaults: 4580, and no credentials checked)
'use strict';
const http = require('http');
const crypto = require('crypto');

const port = Number(process.argv[2] || 4580);
const account = process.argv[3];
const sites = new Map();    // site reference -> { SiteReference, CommonName, SiteKeyBase64, IsActive, Invitations }
const lists = new Map();    // 'devices/site/<reference>' or 'firmware/<deviceType>' -> posted items

function send(res, status, body, headers) {
  res.writeHead(status, Object.assign({ 'Content-Type': 'application/json' }, headers));
  res.end(body === undefined ? '' : JSON.stringify(body));
}

// One page of a list, with the X-Pagination header EngageHelpers.GetEngageWebData follows.
function page(res, url, items) {
  const size = Math.max(1, Number(url.searchParams.get('items') || 25));
  const lastPage = Math.max(1, Math.ceil(items.length / size));
  const number = Math.min(Math.max(1, Number(url.searchParams.get('page') || 1)), lastPage);
  const link = (rel, p) => { const u = new URL(url); u.searchParams.set('items', size); u.searchParams.set('page', p); return { Href: u.href, Rel: rel }; };
  const links = [link('self', number), link('first', 1), link('last', lastPage)];
  if (number > 1) links.push(link('previous', number - 1));
  if (number < lastPage) links.push(link('next', number + 1));
  const paging = { totalItems: items.length, PagingLinks: links, firstPage: 1, page: number, previousPage: Math.max(1, number - 1), lastPage };
  send(res, 200, items.slice((number - 1) * size, number * size), { 'X-Pagination': JSON.stringify(paging) });
}

http.createServer((req, res) => {
  const chunks = [];
  req.on('data', chunk => chunks.push(chunk));
  req.on('end', () => {
    const body = Buffer.concat(chunks).toString();
    const url = new URL(req.url, `http://${req.headers.host}`);
    const given = Buffer.from(String(req.headers.authorization || '').replace(/^Basic /, ''), 'base64').toString();
    if (account && given !== account) return send(res, 401, { Message: 'Authorization has been denied for this request.' }, { 'WWW-Authenticate': 'Basic' });
    let posted;
    try { posted = body ? JSON.parse(body) : undefined; } catch (e) { return send(res, 400, { Message: 'The request body is not JSON.' }); }
    const [root, kind, ...rest] = url.pathname.split('/').filter(x => x).map(decodeURIComponent);
    if (root !== 'engage') return send(res, 404, { Message: 'No resource at ' + url.pathname });

    if (kind === 'sites') {
      const [reference] = rest;
      if (req.method === 'POST' && reference === 'register') {
        if (!posted || !posted.CommonName || !posted.SiteKeyBase64) return send(res, 400, { Message: 'CommonName and SiteKeyBase64 are required.' });
        const site = { SiteReference: crypto.randomUUID(), CommonName: posted.CommonName, SiteKeyBase64: posted.SiteKeyBase64, IsActive: !!posted.IsActive, Invitations: [] };
        sites.set(site.SiteReference, site);
        return send(res, 200, site.SiteReference);
      }
      if (req.method === 'POST' && reference === 'invite') {
        const site = sites.get(posted && posted.SiteReference);
        if (!site) return send(res, 404, { Message: 'Site not found.' });
        site.Invitations.push({ Email: posted.Email, Role: posted.Role });
        return send(res, 200, 'Invitation sent to ' + posted.Email);
      }
      const site = sites.get(reference);
      if (!site || rest.length !== 1) return send(res, 404, { Message: 'Site not found.' });
      if (req.method === 'GET') return send(res, 200, site);
      if (req.method === 'PUT') { Object.assign(site, { CommonName: posted.CommonName, IsActive: !!posted.IsActive }); return send(res, 200, site); }
      if (req.method === 'DELETE') { sites.delete(reference); lists.delete('devices/site/' + reference); return send(res, 200); }
    }

    if ((kind === 'devices' && rest[0] === 'site' && rest.length === 2) || (kind === 'firmware' && rest.length === 1)) {
      if (kind === 'devices' && !sites.has(rest[1])) return send(res, 404, { Message: 'Site not found.' });
      const key = [kind, ...rest].join('/');
      if (!lists.has(key)) lists.set(key, []);
      if (req.method === 'GET') return page(res, url, lists.get(key));
      if (req.method === 'POST') {
        const added = [].concat(posted || []).map(x => kind === 'devices' ? Object.assign({ DeviceReference: crypto.randomUUID() }, x) : x);
        lists.get(key).push(...added);
        return send(res, 200, added);
      }
    }
    send(res, 405, { Message: `${req.method} is not allowed on ${url.pathname}` });
  });
}).listen(port, '127.0.0.1', () => console.log(`Engage API stand-in on http://127.0.0.1:${port}/`));
