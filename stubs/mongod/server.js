// Stand-in for a MongoDB server (mongod): speaks the wire protocol (OP_MSG, and OP_QUERY for the first handshake)
// as MongoDB.Driver 2.x does, keeps every database in memory, and hands queries, update operators and
// aggregation pipelines to the npm package mingo and the wire format to bson.
// Usage: node server.js [port] [host]   (defaults: 27017 127.0.0.1; env MONGOD_PORT, MONGOD_HOST)
'use strict';
const net = require('net');
const { BSON, ObjectId, Long, Binary, Timestamp } = require('bson');
require('mingo/init/system'); // registers every query, update and pipeline operator
const mingo = require('mingo');
const { update: applyUpdate } = require('mingo/updater');
const { resolve } = require('mingo/util');
const { Context, OpType, computeValue, getOperator } = require('mingo/core');

// mingo compares objects it does not know by toString(): give binaries (GUIDs) a faithful one.
const binaryToString = Binary.prototype.toString;
Binary.prototype.toString = function (encoding) {
  return encoding ? binaryToString.call(this, encoding) : `Binary(${this.sub_type},${Buffer.from(this.buffer).toString('hex')})`;
};

const OP_REPLY = 1, OP_QUERY = 2004, OP_MSG = 2013;
const databases = new Map(); // db name -> Map(collection name -> { docs: [], indexes: [] })
const cursors = new Map();   // cursor id (string) -> { ns, docs }
let nextCursorId = 1, nextRequestId = 1, nextConnectionId = 1;

class CommandError extends Error {
  constructor(code, codeName, message) { super(message); this.code = code; this.codeName = codeName; }
}

function db(name) {
  if (!databases.has(name)) databases.set(name, new Map());
  return databases.get(name);
}
function collection(dbName, name, create = true) {
  const d = db(dbName);
  if (!d.has(name) && create) d.set(name, { docs: [], indexes: [{ v: 2, key: { _id: 1 }, name: '_id_' }] });
  return d.get(name);
}
// MongoDB's $first of an empty array gives nothing (the field is left out), where mingo's throws.
const first = getOperator(OpType.EXPRESSION, '$first', { useGlobalContext: true });
const context = Context.init({ [OpType.EXPRESSION]: { $first: (obj, expr, o) => {
  if (Array.isArray(obj)) return first(obj, expr, o);
  const arr = computeValue(obj, expr, null, o);
  return Array.isArray(arr) && !arr.length ? undefined : first(obj, { $literal: arr }, o);
} } });
const options = (dbName) => ({ context, collectionResolver: (name) => (collection(dbName, name, false) || { docs: [] }).docs });
const clone = (doc) => BSON.deserialize(BSON.serialize(doc));

// $text (which mingo lacks) matches, case- and diacritic-insensitively, the documents whose text index fields hold any word
// of $search, every "quoted phrase" and no -negated word or phrase, as MongoDB does (without its stemming and stop words).
// The project's code builds no text index (a deployment makes one), so without one every string is searched, as "$**" does.
const fold = (s) => s.normalize('NFD').replace(/\p{M}/gu, '').toLowerCase();
const words = (s) => fold(s).split(/[^\p{L}\p{N}]+/u).filter(Boolean);
const strings = (v) => (typeof v === 'string' ? [v] : Array.isArray(v) ? v.flatMap(strings) : v && v.constructor === Object ? Object.values(v).flatMap(strings) : []);
function textMatch(coll, { $search }) {
  const index = coll && coll.indexes.find((i) => Object.values(i.key).includes('text'));
  const fields = index ? Object.keys(index.key).filter((k) => index.key[k] === 'text') : ['$**'];
  const terms = [], phrases = [], negated = [], negatedPhrases = [];
  for (const [, minus, phrase, word] of String($search).matchAll(/(-?)"([^"]*)"?|(\S+)/g)) {
    if (phrase === undefined) (word.startsWith('-') ? negated : terms).push(...words(word));
    else if (minus) negatedPhrases.push(fold(phrase));
    else { phrases.push(fold(phrase)); terms.push(...words(phrase)); }
  }
  return function () {
    const texts = fields.flatMap((f) => strings(f === '$**' ? this : resolve(this, f))).map(fold), found = new Set(texts.flatMap(words));
    const holds = (p) => texts.some((t) => t.includes(p));
    return terms.some((w) => found.has(w)) && phrases.every(holds) && !negated.some((w) => found.has(w)) && !negatedPhrases.some(holds);
  };
}
function withText(coll, filter) {
  if (!filter || typeof filter !== 'object') return filter;
  const { $text, ...rest } = filter;
  for (const k of ['$and', '$or', '$nor']) if (Array.isArray(rest[k])) rest[k] = rest[k].map((f) => withText(coll, f));
  return $text ? { ...rest, $where: textMatch(coll, $text) } : rest;
}

function find(dbName, coll, filter, sort, projection, skip, limit) {
  let cursor = new mingo.Query(withText(coll, filter) || {}, options(dbName)).find(coll ? coll.docs : [], projection && Object.keys(projection).length ? projection : undefined);
  if (sort && Object.keys(sort).length) cursor = cursor.sort(sort);
  if (skip) cursor = cursor.skip(skip);
  if (limit) cursor = cursor.limit(Math.abs(limit));
  return cursor.all();
}
function matching(dbName, coll, filter) {
  const query = new mingo.Query(withText(coll, filter) || {}, options(dbName));
  return coll.docs.filter((d) => query.test(d));
}

function cursorReply(ns, docs, batchSize, singleBatch, first = true) {
  const size = batchSize > 0 ? batchSize : 101;
  const batch = docs.slice(0, size), rest = docs.slice(size);
  let id = Long.ZERO;
  if (rest.length && !singleBatch) {
    id = Long.fromNumber(nextCursorId++);
    cursors.set(id.toString(), { ns, docs: rest });
  }
  return { cursor: { [first ? 'firstBatch' : 'nextBatch']: batch, id, ns }, ok: 1 };
}

// A unique index with a partialFilterExpression holds (and checks) only the documents that match it.
const covers = (index) => (index.partialFilterExpression ? (d) => new mingo.Query(index.partialFilterExpression).test(d) : () => true);
function uniqueKeys(coll) {
  return coll.indexes.filter((i) => i.unique || i.name === '_id_').map((i) => ({ fields: Object.keys(i.key), covered: covers(i) }));
}
function keyOf(doc, fields) {
  return JSON.stringify(fields.map((f) => { const v = resolve(doc, f); return v === undefined ? null : String(v); }));
}
function checkUnique(coll, doc, except) {
  for (const { fields, covered } of uniqueKeys(coll)) {
    if (!covered(doc)) continue;
    const key = keyOf(doc, fields);
    if (coll.docs.some((d) => d !== except && covered(d) && keyOf(d, fields) === key))
      throw new CommandError(11000, 'DuplicateKey', `E11000 duplicate key error collection index: ${fields.join('_')} dup key: ${key}`);
  }
}
function insertOne(coll, doc) {
  if (doc._id === undefined) doc = { _id: new ObjectId(), ...doc };
  checkUnique(coll, doc);
  coll.docs.push(doc);
  return doc;
}

// Applies an update document (operators), a replacement document or a pipeline to doc; returns the new doc.
// The positional $ in an update path ("a.$.b") stands for the index of the first element of array "a"
// that the query's condition on "a" ({a: {$elemMatch: c}} or {"a.x": v}) matches.
function positional(dbName, doc, q, expr) {
  const out = {};
  for (const [path, value] of Object.entries(expr)) {
    const at = path.search(/\.\$(\.|$)/);
    if (at < 0) { out[path] = value; continue; }
    const prefix = path.slice(0, at), cond = {};
    const conditions = (c) => {
      for (const [k, v] of Object.entries(c || {})) {
        if (k === '$and') v.forEach(conditions);
        else if (k === prefix && v && v.$elemMatch) Object.assign(cond, v.$elemMatch);
        else if (k.startsWith(prefix + '.')) cond[k.slice(prefix.length + 1)] = v;
      }
    };
    conditions(q);
    const query = new mingo.Query(cond, options(dbName));
    const index = (resolve(doc, prefix) || []).findIndex((e) => query.test(e));
    if (index < 0) throw new Error('The positional operator did not find the match needed from the query.');
    out[prefix + '.' + index + path.slice(at + 2)] = value;
  }
  return out;
}
// $pull tests each element against a condition whose first field is not an operator that follows a field name
// ({ $or: [...] }, as the driver renders a PullFilter of m => a || b) as a query on that element, matching embedded
// documents only, as MongoDB does; mingo compares the element itself with any condition holding an operator, so such
// conditions (on a path without $) are applied here. Returns the rest of the $pull for mingo.
const FIELD_OPERATORS = new Set(['$eq', '$ne', '$gt', '$gte', '$lt', '$lte', '$in', '$nin', '$all', '$size', '$exists', '$type', '$mod',
  '$regex', '$options', '$elemMatch', '$not', '$within', '$geoWithin', '$geoIntersects', '$near', '$nearSphere', '$maxDistance',
  '$minDistance', '$bitsAllSet', '$bitsAllClear', '$bitsAnySet', '$bitsAnyClear']);
const isDocument = (v) => !!v && Object.getPrototypeOf(v) === Object.prototype;
function pullByQuery(dbName, doc, expr) {
  const rest = {};
  for (const [path, cond] of Object.entries(expr)) {
    const keys = isDocument(cond) ? Object.keys(cond) : [];
    if (path.includes('$') || !keys.some((k) => k.startsWith('$')) || FIELD_OPERATORS.has(keys[0])) { rest[path] = cond; continue; }
    const at = path.split('.'), last = at.pop(), parent = at.reduce((o, k) => (o == null ? o : o[k]), doc);
    if (parent == null || parent[last] === undefined) continue;
    if (!Array.isArray(parent[last])) throw new Error('Cannot apply $pull to a non-array value');
    const query = new mingo.Query(cond, options(dbName));
    parent[last] = parent[last].filter((e) => !(isDocument(e) && query.test(e)));
  }
  return rest;
}
function updated(dbName, doc, u, arrayFilters, inserting, q) {
  if (Array.isArray(u)) return new mingo.Aggregator(u, options(dbName)).run([doc])[0];
  const keys = Object.keys(u);
  if (!keys.length || !keys[0].startsWith('$')) return { _id: doc._id, ...u };
  const ops = { ...u };
  if (ops.$setOnInsert) {
    if (inserting) ops.$set = { ...(ops.$set || {}), ...ops.$setOnInsert };
    delete ops.$setOnInsert;
  }
  if (ops.$currentDate) { // mingo writes a number; MongoDB writes a date (or a timestamp when asked)
    const now = new Date();
    ops.$set = { ...(ops.$set || {}) };
    for (const [k, v] of Object.entries(ops.$currentDate)) ops.$set[k] = v && v.$type === 'timestamp' ? new Timestamp({ t: Math.floor(now / 1000), i: 1 }) : now;
    delete ops.$currentDate;
  }
  const copy = clone(doc);
  for (const [op, expr] of Object.entries(ops)) {
    const e = inserting ? expr : positional(dbName, doc, q, expr);
    applyUpdate(copy, { [op]: op === '$pull' ? pullByQuery(dbName, copy, e) : e }, arrayFilters);
  }
  return copy;
}
function upsertSeed(q) {
  const seed = {};
  for (const [k, v] of Object.entries(q || {}))
    if (!k.startsWith('$') && !k.includes('.') && !(v && typeof v === 'object' && !Array.isArray(v) && Object.keys(v).some((x) => x.startsWith('$')))) seed[k] = v;
    else if (k === '$and') for (const c of v) Object.assign(seed, upsertSeed(c));
  return seed;
}
function replaceDoc(coll, oldDoc, newDoc) {
  checkUnique(coll, newDoc, oldDoc);
  coll.docs[coll.docs.indexOf(oldDoc)] = newDoc;
}
function updateMany(dbName, coll, spec) {
  const targets = matching(dbName, coll, spec.q);
  const result = { n: 0, nModified: 0, upserted: null };
  if (!targets.length && spec.upsert) {
    let doc = updated(dbName, upsertSeed(spec.q), spec.u, spec.arrayFilters, true);
    doc = insertOne(coll, doc);
    result.n = 1; result.upserted = doc._id; result.doc = doc;
    return result;
  }
  for (const target of spec.multi ? targets : targets.slice(0, 1)) {
    const doc = updated(dbName, target, spec.u, spec.arrayFilters, false, spec.q);
    result.n++;
    if (Buffer.compare(BSON.serialize(doc), BSON.serialize(target)) !== 0) result.nModified++;
    replaceDoc(coll, target, doc);
    result.doc = doc; result.old = target;
  }
  return result;
}

const commands = {
  hello: (c, ctx) => ({
    ismaster: true, isWritablePrimary: true, helloOk: true, maxBsonObjectSize: 16 * 1024 * 1024,
    maxMessageSizeBytes: 48000000, maxWriteBatchSize: 100000, localTime: new Date(), logicalSessionTimeoutMinutes: 30,
    connectionId: ctx.connectionId, minWireVersion: 0, maxWireVersion: 17, readOnly: false, ok: 1,
  }),
  ping: () => ({ ok: 1 }),
  buildinfo: () => ({ version: '6.0.0', versionArray: [6, 0, 0, 0], maxBsonObjectSize: 16 * 1024 * 1024, ok: 1 }),
  endsessions: () => ({ ok: 1 }),
  killallsessions: () => ({ ok: 1 }),
  getlasterror: () => ({ n: 0, err: null, ok: 1 }),
  listdatabases: () => ({ databases: [...databases.keys()].map((name) => ({ name, sizeOnDisk: 0, empty: false })), ok: 1 }),
  find: (c, ctx) => {
    const docs = find(ctx.db, collection(ctx.db, c.find, false), c.filter, c.sort, c.projection, c.skip, c.limit);
    return cursorReply(`${ctx.db}.${c.find}`, docs, c.batchSize, c.singleBatch || (c.limit < 0));
  },
  getmore: (c, ctx) => {
    const key = c.getMore.toString(), cur = cursors.get(key);
    if (!cur) throw new CommandError(43, 'CursorNotFound', `cursor id ${key} not found`);
    cursors.delete(key);
    const reply = cursorReply(cur.ns, cur.docs, c.batchSize, false, false);
    return reply;
  },
  killcursors: (c) => {
    for (const id of c.cursors || []) cursors.delete(id.toString());
    return { cursorsKilled: c.cursors || [], cursorsNotFound: [], cursorsAlive: [], cursorsUnknown: [], ok: 1 };
  },
  insert: (c, ctx) => {
    const coll = collection(ctx.db, c.insert), writeErrors = [];
    let n = 0;
    (c.documents || []).forEach((doc, index) => {
      if (writeErrors.length && c.ordered !== false) return;
      try { insertOne(coll, doc); n++; } catch (e) { writeErrors.push({ index, code: e.code || 1, errmsg: e.message }); }
    });
    return writeErrors.length ? { n, writeErrors, ok: 1 } : { n, ok: 1 };
  },
  update: (c, ctx) => {
    const coll = collection(ctx.db, c.update), upserted = [], writeErrors = [];
    let n = 0, nModified = 0;
    (c.updates || []).forEach((spec, index) => {
      if (writeErrors.length && c.ordered !== false) return;
      try {
        const r = updateMany(ctx.db, coll, spec);
        n += r.n; nModified += r.nModified;
        if (r.upserted !== null) upserted.push({ index, _id: r.upserted });
      } catch (e) { writeErrors.push({ index, code: e.code || 1, errmsg: e.message }); }
    });
    const reply = { n, nModified, ok: 1 };
    if (upserted.length) reply.upserted = upserted;
    if (writeErrors.length) reply.writeErrors = writeErrors;
    return reply;
  },
  delete: (c, ctx) => {
    const coll = collection(ctx.db, c.delete, false);
    let n = 0;
    for (const spec of c.deletes || []) {
      if (!coll) break;
      const targets = matching(ctx.db, coll, spec.q);
      for (const t of spec.limit === 1 ? targets.slice(0, 1) : targets) { coll.docs.splice(coll.docs.indexOf(t), 1); n++; }
    }
    return { n, ok: 1 };
  },
  findandmodify: (c, ctx) => {
    const coll = collection(ctx.db, c.findAndModify);
    const target = find(ctx.db, coll, c.query, c.sort, undefined, 0, 1)[0];
    const project = (doc) => (doc && c.fields && Object.keys(c.fields).length ? new mingo.Query({}, options(ctx.db)).find([doc], c.fields).all()[0] : doc);
    if (c.remove) {
      if (target) coll.docs.splice(coll.docs.indexOf(target), 1);
      return { lastErrorObject: { n: target ? 1 : 0 }, value: project(target) || null, ok: 1 };
    }
    if (!target && !c.upsert) return { lastErrorObject: { n: 0, updatedExisting: false }, value: null, ok: 1 };
    if (!target) {
      const doc = insertOne(coll, updated(ctx.db, upsertSeed(c.query), c.update, c.arrayFilters, true));
      return { lastErrorObject: { n: 1, updatedExisting: false, upserted: doc._id }, value: c.new ? project(doc) : null, ok: 1 };
    }
    const doc = updated(ctx.db, target, c.update, c.arrayFilters, false, c.query);
    replaceDoc(coll, target, doc);
    return { lastErrorObject: { n: 1, updatedExisting: true }, value: project(c.new ? doc : target), ok: 1 };
  },
  aggregate: (c, ctx) => {
    const coll = collection(ctx.db, c.aggregate, false);
    const pipeline = c.pipeline || [];
    const out = pipeline.length && (pipeline[pipeline.length - 1].$out || pipeline[pipeline.length - 1].$merge);
    const docs = new mingo.Aggregator(out ? pipeline.slice(0, -1) : pipeline, options(ctx.db)).run(coll ? coll.docs : []);
    if (out) {
      const target = collection(ctx.db, typeof out === 'string' ? out : out.into || out.coll);
      target.docs = docs.map((d) => (d._id === undefined ? { _id: new ObjectId(), ...d } : d));
      return cursorReply(`${ctx.db}.${c.aggregate}`, [], 0, true);
    }
    return cursorReply(`${ctx.db}.${c.aggregate}`, docs, c.cursor && c.cursor.batchSize, false);
  },
  count: (c, ctx) => ({ n: find(ctx.db, collection(ctx.db, c.count, false), c.query, undefined, undefined, c.skip, c.limit).length, ok: 1 }),
  distinct: (c, ctx) => {
    const docs = find(ctx.db, collection(ctx.db, c.distinct, false), c.query);
    const values = new mingo.Aggregator([{ $unwind: { path: '$v', preserveNullAndEmptyArrays: false } }, { $group: { _id: '$v' } }])
      .run(new mingo.Aggregator([{ $project: { v: '$' + c.key } }]).run(docs).filter((d) => d.v !== undefined).map((d) => ({ v: Array.isArray(d.v) ? d.v : [d.v] })));
    return { values: values.map((d) => d._id), ok: 1 };
  },
  collstats: (c, ctx) => {
    const name = c[Object.keys(c)[0]]; // sent as collStats or collstats
    const docs = (collection(ctx.db, name, false) || { docs: [] }).docs;
    const size = docs.reduce((sum, d) => sum + BSON.calculateObjectSize(d), 0);
    return { ns: `${ctx.db}.${name}`, count: docs.length, size, avgObjSize: docs.length ? Math.floor(size / docs.length) : 0, ok: 1 };
  },
  create: (c, ctx) => { collection(ctx.db, c.create); return { ok: 1 }; },
  createindexes: (c, ctx) => {
    const coll = collection(ctx.db, c.createIndexes), before = coll.indexes.length;
    for (const index of c.indexes || []) {
      const name = index.name || Object.entries(index.key).map(([k, v]) => `${k}_${v}`).join('_');
      if (!coll.indexes.some((i) => i.name === name)) {
        const entry = { v: 2, ...index, name };
        coll.indexes.push(entry);
        if (entry.unique) {
          const fields = Object.keys(entry.key), seen = new Set();
          for (const d of coll.docs.filter(covers(entry))) {
            const key = keyOf(d, fields);
            if (seen.has(key)) { coll.indexes.pop(); throw new CommandError(11000, 'DuplicateKey', `E11000 duplicate key error index: ${name}`); }
            seen.add(key);
          }
        }
      }
    }
    return { createdCollectionAutomatically: false, numIndexesBefore: before, numIndexesAfter: coll.indexes.length, ok: 1 };
  },
  listindexes: (c, ctx) => {
    const coll = collection(ctx.db, c.listIndexes, false);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', `ns does not exist: ${ctx.db}.${c.listIndexes}`);
    return cursorReply(`${ctx.db}.${c.listIndexes}`, coll.indexes, c.cursor && c.cursor.batchSize, false);
  },
  dropindexes: (c, ctx) => {
    const coll = collection(ctx.db, c.dropIndexes, false);
    if (coll) coll.indexes = coll.indexes.filter((i) => i.name === '_id_' || (c.index !== '*' && i.name !== c.index && JSON.stringify(i.key) !== JSON.stringify(c.index)));
    return { ok: 1 };
  },
  listcollections: (c, ctx) => {
    const all = [...db(ctx.db).keys()].map((name) => ({ name, type: 'collection', options: {}, info: { readOnly: false } }));
    const docs = find(ctx.db, { docs: all }, c.filter, undefined, c.nameOnly ? { name: 1, type: 1, _id: 0 } : undefined);
    return cursorReply(`${ctx.db}.$cmd.listCollections`, docs, c.cursor && c.cursor.batchSize, false);
  },
  drop: (c, ctx) => {
    const coll = collection(ctx.db, c.drop, false);
    if (!coll) throw new CommandError(26, 'NamespaceNotFound', 'ns not found');
    db(ctx.db).delete(c.drop);
    return { ns: `${ctx.db}.${c.drop}`, nIndexesWas: coll.indexes.length, ok: 1 };
  },
  dropdatabase: (c, ctx) => { databases.delete(ctx.db); return { dropped: ctx.db, ok: 1 }; },
};
commands.ismaster = commands.hello;

function run(command, ctx) {
  const name = Object.keys(command)[0];
  const handler = commands[name.toLowerCase()];
  try {
    if (!handler) throw new CommandError(59, 'CommandNotFound', `no such command: '${name}'`);
    return handler(command, ctx);
  } catch (e) {
    if (!(e instanceof CommandError)) console.error(`mongod stand-in: ${name} failed:`, e);
    return { ok: 0, errmsg: e.message, code: e.code || 8, codeName: e.codeName || 'UnknownError' };
  }
}

const bsonOptions = { promoteLongs: true, promoteValues: true };
function header(length, responseTo, opCode) {
  const h = Buffer.alloc(16);
  h.writeInt32LE(length, 0); h.writeInt32LE(nextRequestId++, 4); h.writeInt32LE(responseTo, 8); h.writeInt32LE(opCode, 12);
  return h;
}
function handleMessage(buf, ctx) {
  const requestId = buf.readInt32LE(4), opCode = buf.readInt32LE(12);
  if (opCode === OP_MSG) {
    const flags = buf.readUInt32LE(16), end = buf.length - (flags & 1 ? 4 : 0);
    let pos = 20, command = null;
    const sequences = {};
    while (pos < end) {
      const kind = buf[pos++];
      if (kind === 0) {
        const size = buf.readInt32LE(pos);
        command = BSON.deserialize(buf.subarray(pos, pos + size), bsonOptions);
        pos += size;
      } else {
        const size = buf.readInt32LE(pos), stop = pos + size;
        let p = pos + 4;
        const nul = buf.indexOf(0, p);
        const id = buf.toString('utf8', p, nul);
        p = nul + 1;
        const docs = [];
        while (p < stop) { const s = buf.readInt32LE(p); docs.push(BSON.deserialize(buf.subarray(p, p + s), bsonOptions)); p += s; }
        sequences[id] = docs;
        pos = stop;
      }
    }
    Object.assign(command, sequences);
    ctx.db = command.$db || 'admin';
    const body = BSON.serialize(run(command, ctx));
    const more = Buffer.from([0, 0, 0, 0, 0]);
    return Buffer.concat([header(16 + 5 + body.length, requestId, OP_MSG), more, body]);
  }
  if (opCode === OP_QUERY) {
    let pos = 20;
    const nul = buf.indexOf(0, pos);
    const ns = buf.toString('utf8', pos, nul);
    pos = nul + 1 + 8;
    const size = buf.readInt32LE(pos);
    let command = BSON.deserialize(buf.subarray(pos, pos + size), bsonOptions);
    if (command.$query) command = command.$query;
    ctx.db = ns.split('.')[0];
    const body = BSON.serialize(run(command, ctx));
    const reply = Buffer.alloc(20);
    reply.writeInt32LE(0, 0); reply.writeBigInt64LE(0n, 4); reply.writeInt32LE(0, 12); reply.writeInt32LE(1, 16);
    return Buffer.concat([header(16 + 20 + body.length, requestId, OP_REPLY), reply, body]);
  }
  throw new Error(`unsupported opCode ${opCode}`);
}

function start(port, host) {
  const server = net.createServer((socket) => {
    const ctx = { connectionId: nextConnectionId++ };
    let pending = Buffer.alloc(0);
    socket.on('data', (chunk) => {
      pending = Buffer.concat([pending, chunk]);
      while (pending.length >= 4 && pending.length >= pending.readInt32LE(0)) {
        const length = pending.readInt32LE(0);
        const message = pending.subarray(0, length);
        pending = pending.subarray(length);
        try { socket.write(handleMessage(message, ctx)); } catch (e) { console.error('mongod stand-in:', e.message); socket.destroy(); return; }
      }
    });
    socket.on('error', () => {});
  });
  server.listen(port, host, () => console.log(`mongod stand-in listening on ${host}:${port}`));
  return server;
}

if (require.main === module) {
  start(Number(process.argv[2] || process.env.MONGOD_PORT || 27017), process.argv[3] || process.env.MONGOD_HOST || '127.0.0.1');
}
module.exports = { start };
